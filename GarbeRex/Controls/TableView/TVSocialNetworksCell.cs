/*
 * Shows a table cell with a horizontally scrollable row of icons for ten social network values and
 * an edit icon on the right. Values arrive in three ways: one at a time through SetSocialNetwork,
 * through the CLR property setters, or as bindings to a SocialNetworks object set up by
 * SetSocialNetworks. Each stored value change reaches OnBindablePropertyChanged, which raises a
 * change for the computed HasSocialNetworks so the placeholder label's binding re-reads it.
 * Tapping an icon passes that property's current value to App.PhoneFeatureService. Tapping the
 * edit icon raises EditTapped for the owner to handle.
 */
using System;
using Localization;
using RenveVan.Data;
using GarbeRex.Styles;
using GarbeRex.ValueConverters;
using Xamarin.Forms;

namespace GarbeRex.Controls.TableView
{
    /// <summary>
    /// Builds its whole view tree once, in the constructor. After that, only the bindable
    /// properties below change what it shows.
    /// </summary>
    public class TVSocialNetworksCell : TVModalCell
    {
        /// <summary>
        /// The ten network properties share one shape: a string with default null, a one-way
        /// default binding mode and the same change callback. Adding another network needs a
        /// property here, a CLR wrapper, a term in HasSocialNetworks, an icon block in the
        /// constructor and a case in both setter methods.
        /// </summary>
        public static readonly BindableProperty SkypeProperty = BindableProperty.Create(nameof(Skype), typeof(string), typeof(TVSocialNetworksCell), null, propertyChanged: OnBindablePropertyChanged, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty SlackProperty = BindableProperty.Create(nameof(Slack), typeof(string), typeof(TVSocialNetworksCell), null, propertyChanged: OnBindablePropertyChanged, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty TwitterProperty = BindableProperty.Create(nameof(Twitter), typeof(string), typeof(TVSocialNetworksCell), null, propertyChanged: OnBindablePropertyChanged, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty FacebookProperty = BindableProperty.Create(nameof(Facebook), typeof(string), typeof(TVSocialNetworksCell), null, propertyChanged: OnBindablePropertyChanged, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty LinkedInProperty = BindableProperty.Create(nameof(LinkedIn), typeof(string), typeof(TVSocialNetworksCell), null, propertyChanged: OnBindablePropertyChanged, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty XingProperty = BindableProperty.Create(nameof(Xing), typeof(string), typeof(TVSocialNetworksCell), null, propertyChanged: OnBindablePropertyChanged, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty InstagramProperty = BindableProperty.Create(nameof(Instagram), typeof(string), typeof(TVSocialNetworksCell), null, propertyChanged: OnBindablePropertyChanged, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty FlickrProperty = BindableProperty.Create(nameof(Flickr), typeof(string), typeof(TVSocialNetworksCell), null, propertyChanged: OnBindablePropertyChanged, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty YouTubeProperty = BindableProperty.Create(nameof(YouTube), typeof(string), typeof(TVSocialNetworksCell), null, propertyChanged: OnBindablePropertyChanged, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty PinterestProperty = BindableProperty.Create(nameof(Pinterest), typeof(string), typeof(TVSocialNetworksCell), null, propertyChanged: OnBindablePropertyChanged, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Starts false, so the edit column is hidden until the owner turns it on. It uses the same
        /// callback as the network properties, so toggling it also raises a HasSocialNetworks
        /// notification.
        /// </summary>
        public static readonly BindableProperty ShowEditProperty = BindableProperty.Create(nameof(ShowEdit), typeof(bool), typeof(TVSocialNetworksCell), defaultValue: false, propertyChanged: OnBindablePropertyChanged, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Raised with this cell as sender when the edit icon is tapped. If no handler is attached,
        /// the null-conditional invoke makes the tap do nothing.
        /// </summary>
        public override event EventHandler EditTapped;

        public string Skype
        {
            get => (string) GetValue(SkypeProperty);
            // The wrapper stores the value and then raises notifications for Skype and
            // HasSocialNetworks itself, and the nine wrappers below follow the same steps for
            // their own property. Values pushed by a binding go through SetValue and skip this
            // setter, so for that path HasSocialNetworks is refreshed by the static change
            // callback instead.
            set
            {
                SetValue(SkypeProperty, value);
                OnPropertyChanged(nameof(Skype));
                OnPropertyChanged(nameof(HasSocialNetworks));
            }
        }

        public string Slack
        {
            get => (string)GetValue(SlackProperty);
            set
            {
                SetValue(SlackProperty, value);
                OnPropertyChanged(nameof(Slack));
                OnPropertyChanged(nameof(HasSocialNetworks));
            }
        }

        public string Twitter
        {
            get => (string)GetValue(TwitterProperty);
            set
            {
                SetValue(TwitterProperty, value);
                OnPropertyChanged(nameof(Twitter));
                OnPropertyChanged(nameof(HasSocialNetworks));
            }
        }

        public string Facebook
        {
            get => (string)GetValue(FacebookProperty);
            set
            {
                SetValue(FacebookProperty, value);
                OnPropertyChanged(nameof(Facebook));
                OnPropertyChanged(nameof(HasSocialNetworks));
            }
        }

        public string LinkedIn
        {
            get => (string)GetValue(LinkedInProperty);
            set
            {
                SetValue(LinkedInProperty, value);
                OnPropertyChanged(nameof(LinkedIn));
                OnPropertyChanged(nameof(HasSocialNetworks));
            }
        }

        public string Xing
        {
            get => (string)GetValue(XingProperty);
            set
            {
                SetValue(XingProperty, value);
                OnPropertyChanged(nameof(Xing));
                OnPropertyChanged(nameof(HasSocialNetworks));
            }
        }

        public string Instagram
        {
            get => (string)GetValue(InstagramProperty);
            set
            {
                SetValue(InstagramProperty, value);
                OnPropertyChanged(nameof(Instagram));
                OnPropertyChanged(nameof(HasSocialNetworks));
            }
        }

        public string Flickr
        {
            get => (string)GetValue(FlickrProperty);
            set
            {
                SetValue(FlickrProperty, value);
                OnPropertyChanged(nameof(Flickr));
                OnPropertyChanged(nameof(HasSocialNetworks));
            }
        }

        public string YouTube
        {
            get => (string)GetValue(YouTubeProperty);
            set
            {
                SetValue(YouTubeProperty, value);
                OnPropertyChanged(nameof(YouTube));
                OnPropertyChanged(nameof(HasSocialNetworks));
            }
        }

        public string Pinterest
        {
            get => (string)GetValue(PinterestProperty);
            set
            {
                SetValue(PinterestProperty, value);
                OnPropertyChanged(nameof(Pinterest));
                OnPropertyChanged(nameof(HasSocialNetworks));
            }
        }

        /// <summary>
        /// Computed on every read and never stored. It is true when at least one of the ten strings
        /// is non-null and non-empty, and a value of a single space counts as present. Example: if
        /// all are null except Twitter = "x", the result is true; if all are null or "", it is
        /// false.
        /// </summary>
        public bool HasSocialNetworks =>
            !string.IsNullOrEmpty(Skype) ||
            !string.IsNullOrEmpty(Slack) ||
            !string.IsNullOrEmpty(Twitter) ||
            !string.IsNullOrEmpty(Facebook) ||
            !string.IsNullOrEmpty(LinkedIn) ||
            !string.IsNullOrEmpty(Xing)||
            !string.IsNullOrEmpty(Instagram) ||
            !string.IsNullOrEmpty(Flickr)||
            !string.IsNullOrEmpty(YouTube) ||
            !string.IsNullOrEmpty(Pinterest);

        /// <summary>
        /// Backed by ShowEditProperty, so the edit column's visibility binding further down can
        /// follow it.
        /// </summary>
        public override bool ShowEdit
        {
            get { return (bool)GetValue(ShowEditProperty); }
            set { SetValue(ShowEditProperty, value); }
        }
        public TVSocialNetworksCell()
        {
            // Row holding the placeholder label and the ten icons in a fixed order. The top
            // padding is 2 larger than the bottom, spacing 19 separates the icons, and the right
            // padding is zero while the grid below carries a right margin.
            var stackLayout = new StackLayout
            {
                Padding = new Thickness(FormStyles.HorizontalCellPadding, FormStyles.VerticalListPadding + 2, 0, FormStyles.VerticalListPadding),
                Spacing = 19,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start

            };

            // Italic placeholder text for the case where no network is set.
            var noSocialNetworksLabel = new Label
            {
                Text = Localize.Translate("Label.NoSocialNetworks"),
                FontAttributes = FontAttributes.Italic,
                Margin = new Thickness(0, 10),
            };
            // The label's visibility follows HasSocialNetworks through BooleanNegationConverter.
            // HasSocialNetworks is computed, so this binding only re-reads it when a
            // PropertyChanged for that name is raised, which the setters and
            // OnBindablePropertyChanged both do.
            noSocialNetworksLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Source = this,
                Path = nameof(HasSocialNetworks),
                Converter = new BooleanNegationConverter()
            });
            // Added before any icon, so it is the leftmost child of the row.
            stackLayout.Children.Add(noSocialNetworksLabel);

            // Skype
            var skypeImage = new Image
            {
                Source = "Social_Skype",
                HeightRequest = 32,
            };
            // Each icon gets a localized help text for screen readers, because the image itself
            // carries no text.
            AutomationProperties.SetHelpText(skypeImage, Localize.Translate("Accessibility.Open.Skype"));
            // The command reads the Skype property at tap time, so it uses the current value
            // rather than the one present at construction. Skype has its own PhoneFeatureService
            // call, Twitter uses OpenTwitter, and the other eight networks all go through Browse.
            skypeImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    App.PhoneFeatureService.Skype(Skype);
                }),
            });
            // Visibility follows the Skype property through NotEmptyToBooleanConverter. Every icon
            // below repeats this pattern with its own property, and an icon hidden this way takes
            // no space in the row.
            skypeImage.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Source = this,
                Path = nameof(Skype),
                Converter = new NotEmptyToBooleanConverter()
            });
            stackLayout.Children.Add(skypeImage);

            // Slack
            var slackImage = new Image
            {
                Source = "Social_Slack",
                HeightRequest = 32,
            };
            AutomationProperties.SetHelpText(slackImage, Localize.Translate("Accessibility.Open.Slack"));
            slackImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    App.PhoneFeatureService.Browse(Slack);
                }),
            });
            slackImage.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Source = this,
                Path = nameof(Slack),
                Converter = new NotEmptyToBooleanConverter()
            });
            stackLayout.Children.Add(slackImage);

            // Twitter
            var twitterImage = new Image
            {
                Source = "Social_Twitter",
                HeightRequest = 32,
            };
            AutomationProperties.SetHelpText(twitterImage, Localize.Translate("Accessibility.Open.Twitter"));
            twitterImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Twitter's value goes to OpenTwitter instead of Browse. Its accepted format
                    // is therefore whatever that service method takes, not necessarily what Browse
                    // takes.
                    App.PhoneFeatureService.OpenTwitter(Twitter);
                }),
            });
            twitterImage.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Source = this,
                Path = nameof(Twitter),
                Converter = new NotEmptyToBooleanConverter()
            });
            stackLayout.Children.Add(twitterImage);

            // Facebook
            var facebookImage = new Image
            {
                Source = "Social_Facebook",
                HeightRequest = 32,
            };
            AutomationProperties.SetHelpText(facebookImage, Localize.Translate("Accessibility.Open.Facebook"));
            facebookImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    App.PhoneFeatureService.Browse(Facebook);
                }),
            });
            facebookImage.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Source = this,
                Path = nameof(Facebook),
                Converter = new NotEmptyToBooleanConverter()
            });
            stackLayout.Children.Add(facebookImage);

            // LinkedIn
            var linkedInImage = new Image
            {
                Source = "Social_LinkedIn",
                HeightRequest = 32,
            };
            AutomationProperties.SetHelpText(linkedInImage, Localize.Translate("Accessibility.Open.LinkedIn"));
            linkedInImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    App.PhoneFeatureService.Browse(LinkedIn);
                }),
            });
            linkedInImage.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Source = this,
                Path = nameof(LinkedIn),
                Converter = new NotEmptyToBooleanConverter()
            });
            stackLayout.Children.Add(linkedInImage);

            // Xing
            var xingImage = new Image
            {
                Source = "Social_Xing",
                HeightRequest = 32,
            };
            AutomationProperties.SetHelpText(xingImage, Localize.Translate("Accessibility.Open.Xing"));
            xingImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    App.PhoneFeatureService.Browse(Xing);
                }),
            });
            xingImage.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Source = this,
                Path = nameof(Xing),
                Converter = new NotEmptyToBooleanConverter()
            });
            stackLayout.Children.Add(xingImage);

            // Instagram
            var instagramImage = new Image
            {
                Source = "Social_Instagram",
                HeightRequest = 32,
            };
            AutomationProperties.SetHelpText(instagramImage, Localize.Translate("Accessibility.Open.Instagram"));
            instagramImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    App.PhoneFeatureService.Browse(Instagram);
                }),
            });
            instagramImage.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Source = this,
                Path = nameof(Instagram),
                Converter = new NotEmptyToBooleanConverter()
            });
            stackLayout.Children.Add(instagramImage);

            // Flickr
            var flickrImage = new Image
            {
                Source = "Social_Flickr",
                HeightRequest = 32,
            };
            AutomationProperties.SetHelpText(flickrImage, Localize.Translate("Accessibility.Open.Flickr"));
            flickrImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    App.PhoneFeatureService.Browse(Flickr);
                }),
            });
            flickrImage.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Source = this,
                Path = nameof(Flickr),
                Converter = new NotEmptyToBooleanConverter()
            });
            stackLayout.Children.Add(flickrImage);

            // YouTube
            var youTubeImage = new Image
            {
                Source = "Social_YouTube",
                HeightRequest = 32,
            };
            AutomationProperties.SetHelpText(youTubeImage, Localize.Translate("Accessibility.Open.YouTube"));
            youTubeImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    App.PhoneFeatureService.Browse(YouTube);
                }),
            });
            youTubeImage.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Source = this,
                Path = nameof(YouTube),
                Converter = new NotEmptyToBooleanConverter()
            });
            stackLayout.Children.Add(youTubeImage);

            // Pinterest
            var pinterestImage = new Image
            {
                Source = "Social_Pinterest",
                HeightRequest = 32,
            };
            AutomationProperties.SetHelpText(pinterestImage, Localize.Translate("Accessibility.Open.Pinterest"));
            pinterestImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    App.PhoneFeatureService.Browse(Pinterest);
                }),
            });
            pinterestImage.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Source = this,
                Path = nameof(Pinterest),
                Converter = new NotEmptyToBooleanConverter()
            });
            stackLayout.Children.Add(pinterestImage);


            // The scrollable icon row takes the remaining width (star column) and the edit column
            // takes only what its content needs (auto column). The right margin adds 11 to the
            // standard horizontal cell padding.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto)},
                },
                Margin = new Thickness(0, 0, FormStyles.HorizontalCellPadding + 11, 0)
            };
            // A horizontal ScrollView keeps all ten icons reachable when they don't fit the cell's
            // width. Without it they would be clipped or squeeze the edit column.
            grid.Children.Add(new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                Content = stackLayout
            }, 0, 0);

            // Unlike the network icons, the edit image has no visibility binding of its own. The
            // stack that wraps it is what gets hidden.
            var editImage = new Image
            {
                Source = "Actions_Edit",
            };
            // The tap handler only raises EditTapped, so any editing UI is up to the subscriber.
            editImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    EditTapped?.Invoke(this, new EventArgs());
                }),
            });
            AutomationProperties.SetHelpText(editImage, Localize.Translate("Accessibility.Edit.SocialNetworks"));
            var editStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            editStack.Children.Add(editImage);
            // Bound directly to ShowEdit with no converter, since both are bool. When the stack is
            // hidden, the auto-width column has nothing visible to size to, and the icon row gets
            // the width.
            editStack.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Source = this,
                Path = nameof(ShowEdit)
            });
            grid.Children.Add(editStack, 1, 0);

            // Every binding built above names this cell as its Source, so this assignment does not
            // change them. It only sets the context for bindings that give no Source.
            BindingContext = this;
            // Assigned last, after all children and bindings exist, so the cell displays the
            // finished grid.
            View = grid;
        }

        /// <summary>
        /// Sets one network by its property name, matched exactly and case-sensitively, e.g.
        /// ("Twitter", "x") sets Twitter to "x". An unknown or null type matches no case and is
        /// ignored without error. A null or empty value clears that network. The CLR setters are
        /// used, so HasSocialNetworks is notified as well.
        /// </summary>
        public void SetSocialNetwork(string type, string value)
        {
            switch (type)
            {
                case nameof(Skype):
                    Skype = value;
                    break;
                case nameof(Slack):
                    Slack = value;
                    break;
                case nameof(Twitter):
                    Twitter = value;
                    break;
                case nameof(Facebook):
                    Facebook = value;
                    break;
                case nameof(LinkedIn):
                    LinkedIn = value;
                    break;
                case nameof(Xing):
                    Xing = value;
                    break;
                case nameof(Instagram):
                    Instagram = value;
                    break;
                case nameof(Flickr):
                    Flickr = value;
                    break;
                case nameof(YouTube):
                    YouTube = value;
                    break;
                case nameof(Pinterest):
                    Pinterest = value;
                    break;
            }
        }

        /// <summary>
        /// Binds each of the ten properties to the same-named property on networks in this cell's
        /// default one-way mode, so values flow from the SocialNetworks object into the cell and
        /// never back. nameof(networks.Skype) yields just "Skype", which becomes the binding path.
        /// Calling this again replaces the earlier bindings with ones to the new object.
        /// </summary>
        public void SetSocialNetworks(SocialNetworks networks)
        {
            SetBinding(SkypeProperty, new Binding(nameof(networks.Skype), source: networks));
            SetBinding(SlackProperty, new Binding(nameof(networks.Slack), source: networks));
            SetBinding(TwitterProperty, new Binding(nameof(networks.Twitter), source: networks));
            SetBinding(FacebookProperty, new Binding(nameof(networks.Facebook), source: networks));
            SetBinding(LinkedInProperty, new Binding(nameof(networks.LinkedIn), source: networks));
            SetBinding(XingProperty, new Binding(nameof(networks.Xing), source: networks));
            SetBinding(InstagramProperty, new Binding(nameof(networks.Instagram), source: networks));
            SetBinding(FlickrProperty, new Binding(nameof(networks.Flickr), source: networks));
            SetBinding(YouTubeProperty, new Binding(nameof(networks.YouTube), source: networks));
            SetBinding(PinterestProperty, new Binding(nameof(networks.Pinterest), source: networks));
        }

        /// <summary>
        /// Runs for all eleven bindable properties whenever their stored value changes, including
        /// changes pushed by bindings that bypass the CLR setters. The cast relies on bindable
        /// being this cell type, which holds because the callback is registered only on properties
        /// declared here.
        /// </summary>
        private static void OnBindablePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as TVSocialNetworksCell).OnPropertyChanged(nameof(HasSocialNetworks));
        }
    }
}
