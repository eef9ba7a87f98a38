/*
 * Shows one member as a row with a circular photo, the full name and, for an inactive member whose
 * Type is "MEMBER", a sepia-tinted photo plus an unavailable marker. All content is read from the
 * Member once in the constructor. The name is assigned rather than bound, so later changes to the
 * member do not refresh the row.
 */
using System;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using RenveVan.Data;
using GarbeRex.Styles;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;

namespace GarbeRex.Controls.TableView {
    public class TVMemberCell : TVCell {
        public Member Member { get; private set; }

        public TVMemberCell(Member member) {
            // A null member throws a NullReferenceException below, when PhotoUri is read.
            Member = member;

            Cell.RowDefinitions = new RowDefinitionCollection() {
                new RowDefinition() {
                    Height = GridLength.Auto
                }
            };

            // The third column keeps its 16 units even when no marker is added, so names line up
            // across active and inactive rows.
            Cell.ColumnDefinitions = new ColumnDefinitionCollection() {
                new ColumnDefinition() {
                    Width = 40
                },
                new ColumnDefinition() {Width = new GridLength(1, GridUnitType.Star)},
                new ColumnDefinition() { Width = 16 }
            };

            // FFImageLoading caches the loaded photo for 90 minutes and clips it to a circle
            // before display.
            CachedImage memberPhoto = new CachedImage() {
                Source = member.PhotoUri,
                Aspect = Aspect.AspectFill,
                WidthRequest = 25,
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.Start,
                CacheDuration = TimeSpan.FromMinutes(90),
                Transformations = {
                    new CircleTransformation()
                }
            };
            Cell.Children.Add(memberPhoto, 0, 0);
            var primaryLabel = new Label() {
                FontSize = TVTableView.GetFontSize((int) FormStyles.DetailFontSize),
                Text = Member.FullName
            };
            primaryLabel.SetDynamicResource(Label.TextColorProperty, "SectionCellPrimaryTextColor");
            var nameStack = new StackLayout() {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center,
                Children = { primaryLabel }
            };
            Cell.Children.Add(nameStack, 1, 0);

            if(!member.Active && member.Type == "MEMBER") {
                // The sepia transformation is appended after the circle transformation, so both
                // apply to the photo.
                memberPhoto.Transformations.Add(new SepiaTransformation());
                var DeceasedImage = new StackLayout() {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Center,
                    Children = {
                        new Image() {
                            Source = "Misc_Unavailable",
                            HeightRequest = 16
                        }
                    }
                };
                Cell.Children.Add(DeceasedImage, 2, 0);
            }
        }
    }
}
