/*
 * Describes a multi-district with its districts, links and shortcuts. LocalizedName and ShortName
 * use an id parsed out of Name, and fall back to Name itself when it does not fit the expected
 * pattern.
 */
namespace RenveVan.Data
{
    public class MultiDistrict
    {
        public int Id { get; set; }
        public string Uuid { get; set; }
        public string Name { get; set; }
        public string Website { get; set; }
        public District[] Districts { get; set; }
        public string Digimag { get; set; }
        public string Skillbase { get; set; }
        public Shortcut[] Shortcuts { get; set; }
        public bool HasCommittee { get; set; }

        public string Type { get => "MULTI_DISTRICT"; }

        public string LocalizedName
        {
            get => InternalId == null ? Name : Localization.Localize.Translate("Login.MD." + InternalId);
        }

        public string ShortName
        {
            get => InternalId == null ? Name : "MD " + InternalId;
        }

        /// <summary>
        /// Name must start with "MD" and have its first '-' past index 3. The id is the text from
        /// index 2 up to two characters before the '-', trimmed. Example: "MD 12 - X" has its '-'
        /// at index 6, so Substring(2, 3) gives " 12", which becomes "12". ShortName is then "MD
        /// 12" and the translation key is "Login.MD.12".
        /// </summary>
        private string InternalId
        {
            get
            {
                if (!Name.StartsWith("MD", System.StringComparison.CurrentCulture))
                    return null;
                var delimiter = Name.IndexOf('-');
                if (delimiter <= 3)
                    return null;
                return Name.Substring(2, delimiter - 3).Trim();
            }
        }
    }
}
