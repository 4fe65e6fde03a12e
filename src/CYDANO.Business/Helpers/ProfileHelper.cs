/*
 * Validates, creates and lists profiles. GetNewProfile picks the first default-based name that is
 * not yet stored, checking each candidate with IsProfileNameExists. That method loads every stored
 * profile through a new ProfileRepository on each call. GetEmbeddedProfiles builds the built-in
 * profile list in code.
 */
using System;
using CYDANO.Business.Repositories;
using CYDANO.Shared.Data.Gui;

namespace CYDANO.Business.Helpers
{
    public class ProfileHelper
    {
        private const string DefaultProfileName = "New user profile";

        /// <summary>
        /// The throwing form: it fails with an exception instead of returning false.
        /// </summary>
        public static bool ValidateProfile(Profile profile)
        {
            return ValidateProfile(profile, true);
        }

        /// <summary>
        /// A profile is valid when it is non-null and has a non-empty Name. With throwExceptions
        /// false, the result is only true or false.
        /// </summary>
        public static bool ValidateProfile(Profile profile, bool throwExceptions)
        {
            if (profile == null)
            {
                if (throwExceptions)
                    throw new ArgumentNullException("profile");

                return false;
            }

            if (string.IsNullOrEmpty(profile.Name))
            {
                if (throwExceptions)
                    throw new InvalidOperationException("Profile name is null or empty");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Tries "New user profile", then "New user profile 1", "New user profile 2" and so on. If
        /// the first two names are already stored, the new profile is named "New user profile 2"
        /// with the Description "New user profile 2 description". This method does not store the
        /// profile.
        /// </summary>
        public static Profile GetNewProfile()
        {
            Profile profile = new Profile();

            string profileName = DefaultProfileName;

            if (IsProfileNameExists(profileName))
            {
                int index = 1;

                while (true)
                {
                    profileName = string.Format("{0} {1}", DefaultProfileName, index);

                    if (!IsProfileNameExists(profileName))
                        break;

                    index++;
                }
            }

            profile.Name = profileName;
            profile.Description = string.Format("{0} description", profileName);

            profile.UserProfile = true;

            return profile;
        }

        /// <summary>
        /// The comparison is exact and case-sensitive, so "new user profile" does not match "New
        /// user profile". A null or empty repository result counts as no match.
        /// </summary>
        public static bool IsProfileNameExists(string profileName)
        {
            ProfileRepository profileRepository = new ProfileRepository();
            ProfileCollection profiles = profileRepository.GetAll();

            if (profiles == null || profiles.Count == 0)
                return false;

            foreach (Profile profile in profiles)
            {
                if (profile.Name == profileName)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a new collection on each call, holding one profile: MP4 output with stream copy
        /// for both video and audio, and every resolution, bitrate, rate and channel setting left
        /// as in the source.
        /// </summary>
        public static ProfileCollection GetEmbeddedProfiles()
        {
            ProfileCollection profiles = new ProfileCollection();

            profiles.Add(new Profile(
                                "Youtube to MP4 (stream copy)",
                                "Lossles convertation Youtube movies to MP4 using stream copy.",
                                new ConvertationSettings(
                                    FormatId.Mp4,
                                    new VideoSettings(
                                        VideoCodecId.StreamCopy,
                                        Resolution.SameAsSource,
                                        Bitrate.SameAsSource,
                                        Framerate.SameAsSource,
                                        false,
                                        false
                                    ),
                                    new AudioSettings(
                                        AudioCodecId.StreamCopy,
                                        Bitrate.SameAsSource,
                                        SampleRate.SameAsSource,
                                        Channels.SameAsSource
                                    )
                                ),
                                false
                     )
            );

            return profiles;
        }
    }
}
