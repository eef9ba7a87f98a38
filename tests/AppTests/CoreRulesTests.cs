/*
 * Unit tests that call the library's types directly, without the phone harness or a portal. They
 * cover a folder tree built from file paths, whether two addresses count as one set key, member
 * fields read by name, the chart's scale choice, rewriting of a LinkedIn link, club name matching
 * and month-day date formatting. Each test builds its own objects. The date tests switch the
 * current cultures through FormatIn, which puts the originals back afterwards.
 */
using System;
using System.Globalization;
using System.Linq;
using RenveVan.Data;
using RenveVan.Formatters;
using RenveVan.Services;
using RenveVan.ViewModels.Persons;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// Rules of the RenveVan library: the documents tree, address keys, member fields by name, the
    /// chart's scale, social network links, the club filter and the custom date formats.
    /// </summary>
    public class CoreRulesTests
    {
        /// <summary>
        /// All files fall on the first of a month in 2024, so the month alone decides which date is
        /// newest. The type is the same for every file because no test reads it.
        /// </summary>
        static File NewFile(string title, string path, int month)
        {
            return new File { Title = title, Path = path, Date = new DateTime(2024, month, 1), Type = "PDF" };
        }

        [Fact]
        public void Folder_ListsSubfoldersBeforeFiles_NestsPaths_AndTakesNewestDate()
        {
            var root = new Folder();
            root.Add(NewFile("b.pdf", "", 1));
            root.Add(NewFile("a.pdf", "/", 2));
            root.Add(NewFile("minutes.doc", "Reports/2024/", 5));
            root.Add(NewFile("plan.xls", "Archive/", 3));

            Assert.Equal(new[] { "Archive", "Reports", "a.pdf", "b.pdf" }, root.FoldersFiles.Select(f => f.Title));
            var reports = (Folder)root.FoldersFiles[1];
            var year = (Folder)reports.FoldersFiles.Single();
            Assert.Equal("2024", year.Title);
            Assert.Equal("minutes.doc", year.FoldersFiles.Single().Title);
            Assert.Equal(new DateTime(2024, 5, 1), reports.Date);
            Assert.Equal(new DateTime(2024, 5, 1), root.Date);
        }

        [Fact]
        public void Folder_PathWithoutTrailingSlash_PutsTheFileInThatFolder()
        {
            var root = new Folder();
            root.Add(NewFile("minutes.doc", "Reports", 5));

            var reports = (Folder)root.FoldersFiles.Single();
            Assert.Equal("Reports", reports.Title);
            Assert.Equal("minutes.doc", reports.FoldersFiles.Single().Title);
        }

        [Fact]
        public void Address_EqualAddressesAreOneKey()
        {
            var addresses = new System.Collections.Generic.HashSet<Address>
            {
                new Address { Street = "Marktgasse 1", City = "Bern", Country = "CH" },
                new Address { Street = "Marktgasse 1 ", City = "Bern", Country = "CH", Formatted = "Marktgasse 1, Bern" },
            };

            Assert.Single(addresses);
        }

        [Fact]
        public void Member_AnUnsetKnownFieldReadsEmpty_AnUnknownNameThrows()
        {
            var member = new Member();

            Assert.Equal("", member.GetProperty("Company"));
            Assert.Throws<NotImplementedException>(() => member.GetProperty("Nickname"));
        }

        [Fact]
        public void Graph_AllZeroTotalsKeepALinearScale()
        {
            var graph = new RenveVan.ViewModels.Events.GraphViewModel();
            foreach (var list in new[] { graph.Yes, graph.No, graph.Unknown })
                list.AddRange(new[] { new XY { X = "Mon", Y = 0 }, new XY { X = "Tue", Y = double.NaN } });

            Assert.False(graph.ShouldUseLogarithmicScale());
        }

        static SocialNetworksViewModel NewSocialNetworksViewModel()
        {
            var member = new Member { Uuid = "m1", SocialNetworks = new SocialNetworks() };
            return new SocialNetworksViewModel(null, new RenveVanDirectoryService(), member);
        }

        [Fact]
        public void SocialNetworks_LinkedInCountrySubdomain_IsRewrittenToTheMainSite()
        {
            var viewModel = NewSocialNetworksViewModel();
            viewModel.Networks.LinkedIn = "https://ch.linkedin.com/in/anna";

            Assert.True(viewModel.Networks.Sanitize("LinkedIn"));
            Assert.Equal("https://www.linkedin.com/in/anna", viewModel.Networks.LinkedIn);
        }

        static Club NewClub()
        {
            return new Club
            {
                Name = "Zürich-Limmat",
                FullName = "Lions Club Zürich-Limmat",
                MultiDistrict = "102",
                District = new District { Name = "102 East" },
                Region = new Region { Name = "Region 3" },
                Zone = new Zone { Name = "Zone 31" },
            };
        }

        [Fact]
        public void IsPartialName_MatchesAPartOfTheNameAndTheWholeNameOfZoneRegionDistrictAndMultiDistrict()
        {
            var club = NewClub();

            Assert.True(club.IsPartialName("zürich"));
            Assert.True(club.IsPartialName("LIONS CLUB"));
            Assert.False(club.IsPartialName("Basel"));
            Assert.True(club.IsPartialName("Zone 31"));
            Assert.True(club.IsPartialName("region 3"));
            Assert.True(club.IsPartialName("102 East"));
            Assert.False(club.IsPartialName("Zone 3"));
            Assert.True(club.IsPartialName("102"));
            Assert.False(club.IsPartialName("111"));
        }

        /// <summary>
        /// Sets both current cultures, formats the date through the provider and restores both
        /// cultures in finally, even when formatting throws.
        /// </summary>
        static string FormatIn(string culture, IFormatProvider provider, DateTime date)
        {
            var uiCulture = CultureInfo.CurrentUICulture;
            var formatCulture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentUICulture = CultureInfo.CurrentCulture = new CultureInfo(culture);
                return string.Format(provider, "{0}", date);
            }
            finally
            {
                CultureInfo.CurrentUICulture = uiCulture;
                CultureInfo.CurrentCulture = formatCulture;
            }
        }

        [Fact]
        public void CustomDate_English_AddsTheDaySuffix()
        {
            var provider = new CustomMonthDayDateProvider();

            // The 11th takes "th" while the 21st, 22nd and 23rd take "st", "nd" and "rd".
            Assert.Equal("May 11th", FormatIn("en-US", provider, new DateTime(2024, 5, 11)));
            Assert.Equal("May 21st", FormatIn("en-US", provider, new DateTime(2024, 5, 21)));
            Assert.Equal("May 22nd", FormatIn("en-US", provider, new DateTime(2024, 5, 22)));
            Assert.Equal("May 23rd", FormatIn("en-US", provider, new DateTime(2024, 5, 23)));
            Assert.Equal("May 24th", FormatIn("en-US", provider, new DateTime(2024, 5, 24)));
        }

        [Fact]
        public void CustomDate_GermanTakesADot_OtherLanguagesNoSuffix()
        {
            var provider = new CustomMonthDayDateProvider();

            // German ends the day with a dot, while French gives the plain number.
            Assert.EndsWith(" 21.", FormatIn("de-CH", provider, new DateTime(2024, 5, 21)));
            Assert.EndsWith(" 21", FormatIn("fr-CH", provider, new DateTime(2024, 5, 21)));
        }
    }
}
