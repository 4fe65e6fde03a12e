/*
 * Keeps profiles as an XML-serialized ProfileCollection in one file whose path is fixed at
 * construction. Add, Update and Delete each load the whole collection through GetAll, validate by
 * profile name, build a fresh collection and overwrite the file with WriteProfilesToXml. Names act
 * as keys: Add refuses duplicates, while Update and Delete need the name to exist. GetAll seeds a
 * missing file with the embedded profiles, returns an empty collection when no path is known, and
 * returns null when the XML cannot be deserialized. The mutating methods turn that null into
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using CYDANO.Business.Helpers;
using CYDANO.Shared.Data.Gui;

namespace CYDANO.Business.Repositories
{
    public class ProfileRepository
    {
        /// <summary>
        /// This path may be null, and every public method checks it before reading or writing.
        /// </summary>
        private readonly string xmlFilename;

        public ProfileRepository()
        {
            xmlFilename = FileHelper.GetProfileXmlFilename();
        }

        public void Add(Profile profile)
        {
            if (xmlFilename == null)
                throw new InvalidOperationException("Can't determine profiles xml filename");

            if (profile == null)
                throw new ArgumentNullException("profile");
            if (string.IsNullOrEmpty(profile.Name))
                throw new InvalidOperationException("Profile name is empty or null");

            var profileCollection = GetAll();
            if (profileCollection == null)
                throw new InvalidOperationException("Can't open profiles xml");

            // String == is an ordinal, case-sensitive comparison, so "Home" and "home" count as
            // different profiles.
            foreach (Profile p in profileCollection)
                if (p.Name == profile.Name)
                    throw new InvalidOperationException(string.Format("Profile with the same name already exists: \"{0}\"", profile.Name));

            // The loaded items are copied into a new collection before the new profile is
            // appended, and the whole set is then written back.
            var newProfileCollection = new ProfileCollection();
            newProfileCollection.AddRange(profileCollection);

            newProfileCollection.Add(profile);
            WriteProfilesToXml(newProfileCollection);
        }

        /// <summary>
        /// The entry named profileName is replaced by profile. Because profile.Name may differ,
        /// this can also rename the entry.
        /// </summary>
        public void Update(string profileName, Profile profile)
        {
            if (xmlFilename == null)
                throw new InvalidOperationException("Can't determine profiles xml filename");

            if (profile == null)
                throw new ArgumentNullException("profile");
            if (string.IsNullOrEmpty(profileName))
                throw new InvalidOperationException("profileName is empty or null");
            if (string.IsNullOrEmpty(profile.Name))
                throw new InvalidOperationException("profile.Name is empty or null");

            // get existing profile
            var profileCollection = GetAll();
            if (profileCollection == null)
                throw new InvalidOperationException("Can't open profiles xml");

            // The existence check runs before anything is rebuilt, so an unknown name throws and
            // leaves the file untouched.
            bool found = false;
            foreach (Profile p in profileCollection)
                if (p.Name == profileName)
                {
                    found = true;
                    break;
                }

            if (!found)
                throw new InvalidOperationException(string.Format("Profile with name \"{0}\" not found", profileName));

            var newProfileCollection = new ProfileCollection();
            // Order is kept, and every entry whose name matches is swapped for the new profile.
            foreach (Profile p in profileCollection)
                newProfileCollection.Add(p.Name == profileName ? profile : p);

            WriteProfilesToXml(newProfileCollection);
        }

        public ProfileCollection GetAll()
        {
            if( xmlFilename == null )
                return new ProfileCollection();

            // On first use the embedded defaults are written out and then read back through the
            // normal path below.
            if (!File.Exists(xmlFilename))
                WriteProfilesToXml(ProfileHelper.GetEmbeddedProfiles());

            var fs = new FileStream(xmlFilename, FileMode.Open, FileAccess.Read);
            var reader = new XmlSerializer(typeof(ProfileCollection));
            ProfileCollection items;
            // Only deserialization errors are caught here, and they produce null after the stream
            // is closed. An error while opening the file, two lines up, propagates to the caller.
            try
            {
                items = (ProfileCollection)reader.Deserialize(fs);
            }
            catch (Exception)
            {
                fs.Close();
                return null;
            }
            fs.Close();
            return items;
        }

        private void WriteProfilesToXml(ProfileCollection profileCollection)
        {
            // FileMode.Create creates the file or truncates an existing one, so each write
            // replaces the entire stored collection.
            var fs = new FileStream(xmlFilename, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            var writer = new System.Xml.Serialization.XmlSerializer(typeof(ProfileCollection));
            writer.Serialize(fs, profileCollection);
            fs.Close();
        }

        public void Delete(string profileName)
        {
            if (xmlFilename == null)
                throw new InvalidOperationException("Can't determine profiles xml filename");

            if (string.IsNullOrEmpty(profileName))
                throw new InvalidOperationException("Profile name is empty or null");

            // get existing profile
            var profileCollection = GetAll();
            if (profileCollection == null)
                throw new InvalidOperationException("Can't open profiles xml");

            bool found = false;
            foreach (Profile p in profileCollection)
                if (p.Name == profileName)
                {
                    found = true;
                    break;
                }

            if (!found)
                throw new InvalidOperationException(string.Format("Profile with name \"{0}\" not found", profileName));

            var newProfileCollection = new ProfileCollection();
            // The rebuilt collection keeps the original order and drops every entry with the given
            // name.
            foreach (Profile p in profileCollection)
                if (p.Name != profileName)
                    newProfileCollection.Add(p);

            WriteProfilesToXml(newProfileCollection);
        }

    }
}
