/*
 * A named set of conversion settings with a description. UserProfile tells a user's own profile
 * apart from a built-in one, and the program takes the first stored profile as its settings.
 */
namespace CYDANO.Shared.Data.Gui
{
    /// <summary>
    /// Named conversion settings, kept in profiles.xml
    /// </summary>
    public class Profile
    {
        public Profile()
        {
        }

        /// <summary>
        /// The settings object is stored by reference, so changes to it show through this profile.
        /// </summary>
        public Profile(string name, string description, ConvertationSettings convertationSettings, bool userProfile)
        {
            Name = name;
            Description = description;
            ConvertationSettings = convertationSettings;
            UserProfile = userProfile;
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public ConvertationSettings ConvertationSettings { get; set; }

        /// <summary>Made by the user, not embedded</summary>
        public bool UserProfile { get; set; }
    }
}
