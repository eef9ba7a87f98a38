/*
 * SocialNetworks stores a member's links for ten networks. Each setter raises PropertyChanged only
 * when its value actually changes. Each *Username property derives a handle by stripping the
 * network's URL prefix, which GetPrefix supplies for every network except Slack. Sanitize uses
 * reflection to look up a property by its name, then trims the value, checks it, and rewrites it
 * as a full profile URL. IsValid runs that check without storing anything, and CopyFrom copies
 * through the setters so that only changed properties raise events.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace RenveVan.Data
{
    public class SocialNetworks : INotifyPropertyChanged
    {
        private string _slack;
        private string _skype;
        private string _twitter;
        private string _facebook;
        private string _linkedIn;
        private string _xing;
        private string _instagram;
        private string _flickr;
        private string _youtube;
        private string _pinterest;

        public string Slack
        {
            get => _slack;
            set
            {
                if (value == _slack) return;
                _slack = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Slack has no case in GetPrefix, so its fixed link prefix is written here.
        /// </summary>
        public string SlackUsername => RemovePrefix(Slack, "slack://user?team=YOUR_SLACK_TEAM_ID&id=");

        public string Skype
        {
            get => _skype;
            set
            {
                if (value == _skype) return;
                _skype = value;
                OnPropertyChanged();
            }
        }
        
        public string SkypeUsername => RemovePrefix(Skype, GetPrefix("Skype"));

        public string Twitter
        {
            get => _twitter;
            set
            {
                if (value == _twitter) return;
                _twitter = value;
                OnPropertyChanged();
            }
        }
        
        public string TwitterUsername => RemovePrefix(Twitter, GetPrefix("Twitter"));

        public string Facebook
        {
            get => _facebook;
            set
            {
                if (value == _facebook) return;
                _facebook = value;
                OnPropertyChanged();
            }
        }
        
        public string FacebookUsername => RemovePrefix(Facebook, GetPrefix("Facebook"));

        public string LinkedIn
        {
            get => _linkedIn;
            set
            {
                if (value == _linkedIn) return;
                _linkedIn = value;
                OnPropertyChanged();
            }
        }
        
        public string LinkedInUsername => RemovePrefix(LinkedIn, GetPrefix("LinkedIn"));

        public string Xing
        {
            get => _xing;
            set
            {
                if (value == _xing) return;
                _xing = value;
                OnPropertyChanged();
            }
        }
        
        public string XingUsername => RemovePrefix(Xing, GetPrefix("Xing"));

        public string Instagram
        {
            get => _instagram;
            set
            {
                if (value == _instagram) return;
                _instagram = value;
                OnPropertyChanged();
            }
        }
        
        public string InstagramUsername => RemovePrefix(Instagram, GetPrefix("Instagram"));

        public string Flickr
        {
            get => _flickr;
            set
            {
                if (value == _flickr) return;
                _flickr = value;
                OnPropertyChanged();
            }
        }
        
        public string FlickrUsername => RemovePrefix(Flickr, GetPrefix("Flickr"));

        public string YouTube
        {
            get => _youtube;
            set
            {
                if (value == _youtube) return;
                _youtube = value;
                OnPropertyChanged();
            }
        }
        
        public string YouTubeUsername => RemovePrefix(YouTube, GetPrefix("YouTube"));

        public string Pinterest
        {
            get => _pinterest;
            set
            {
                if (value == _pinterest) return;
                _pinterest = value;
                OnPropertyChanged();
            }
        }
        
        public string PinterestUsername => RemovePrefix(Pinterest, GetPrefix("Pinterest"));

        /// <summary>
        /// A null value, or one that does not start with the prefix under a case-sensitive
        /// current-culture comparison, gives null. Otherwise the text after the prefix is returned.
        /// For example, Twitter's prefix followed by abc yields abc.
        /// </summary>
        private static string RemovePrefix(string value, string prefix)
        {
            if (value == null || !value.StartsWith(prefix, StringComparison.CurrentCulture)) return null;
            return value.Substring(prefix.Length);
        }
        
        /// <summary>
        /// Each assignment goes through a setter, so PropertyChanged fires only for fields whose
        /// values differ from the source.
        /// </summary>
        public void CopyFrom(SocialNetworks source)
        {
            Slack = source.Slack;
            Skype = source.Skype;
            Twitter = source.Twitter;
            Facebook = source.Facebook;
            LinkedIn = source.LinkedIn;
            Xing = source.Xing;
            Instagram = source.Instagram;
            Flickr = source.Flickr;
            YouTube = source.YouTube;
            Pinterest = source.Pinterest;
        }

        /// <summary>
        /// Type must match a case label exactly. Slack, or any unlisted name, falls through to the
        /// default prefix.
        /// </summary>
        private static string GetPrefix(string type)
        {
            var prefix = "";
            switch (type)
            {
                case "Skype":
                    prefix = "skype://";
                    break;
                case "Twitter":
                    prefix = "https://twitter.com/";
                    break;
                case "Facebook":
                    prefix = "https://www.facebook.com/";
                    break;
                case "LinkedIn":
                    prefix = "https://www.linkedin.com/in/";
                    break;
                case "Xing":
                    prefix = "https://www.xing.com/profile/";
                    break;
                case "Instagram":
                    prefix = "https://www.instagram.com/";
                    break;
                case "Flickr":
                    prefix = "https://www.flickr.com/";
                    break;
                case "YouTube":
                    prefix = "https://www.youtube.com/";
                    break;
                case "Pinterest":
                    prefix = "https://www.pinterest.com/";
                    break;
            }

            return prefix;
        }

        public bool Sanitize(string type, bool checkOnly = false)
        {
            // Type must be the exact name of a public property. Otherwise GetProperty returns null
            // and the GetValue call throws.
            var property = GetType().GetProperty(type);
            
            var value = property.GetValue(this) as string;
            // A missing link counts as valid and is left untouched.
            if (value == null) return true;
            value = value.Trim();

            var prefix = GetPrefix(type);
            // A value containing a scheme separator is treated as a full link. Anything else is
            // treated as a bare username.
            if (value.Contains("://"))
            {
                // Check for invites
                if (type.Equals("Skype") && value.StartsWith("https://join.skype.com/invite/", StringComparison.CurrentCulture)) return true;

                // LinkedIn can have subdomains https://stackoverflow.com/q/29087086
                if (type.Equals("LinkedIn")) value = Regex.Replace(value, @"^https://([a-z]+\.)?linkedin.com/in/", prefix);
                
                // Links are accepted only when they start with the network's prefix, ignoring
                // case. A rejected link returns false before anything is stored.
                if (!value.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase)) return false;
            }
            else if (!string.IsNullOrEmpty(value))
            {
                // Sanitization is only necessary if it is a public username
                value = prefix + value.Trim(new[] {'/'});
            }

            // Storing goes through the property setter and so raises PropertyChanged. For example,
            // an Instagram value of " /abc/ " becomes the Instagram prefix followed by abc.
            if (!checkOnly) property.SetValue(this, value);
            return true;
        }

        /// <summary>
        /// The &amp;&amp; chain stops at the first network that fails. Slack is not part of the
        /// check.
        /// </summary>
        public bool IsValid()
        {
            return Sanitize("Skype", true) && Sanitize("Twitter", true) && Sanitize("Facebook", true) && Sanitize("LinkedIn", true) && Sanitize("Xing", true) && Sanitize("Instagram", true) && Sanitize("Flickr", true) && Sanitize("YouTube", true) && Sanitize("Pinterest", true);
        }

        /// <summary>
        /// CallerMemberName fills in the name of the calling property, so the setters pass no
        /// argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
