/*
 * Shows one key figure from per-period activity totals as a tappable tile, with the change against
 * the previous period beside it. The constructor builds the first tile. Each tap advances
 * CurrentState, rebuilds the tile for the next figure and cross-fades it into Cell. The first
 * dictionary entry is read as the current period and the second, when present, as the comparison
 * period; any further entries are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using RenveVan.Data;
using RenveVan.Helpers;

using GarbeRex.Extensions;
using GarbeRex.Styles;
using Localization;

namespace GarbeRex.Controls.TableView.SocialActivities
{
    public class TVSAKeyProperties : TVCell
    {
        /// <summary>
        /// CurrentState starts at the enum default, Donated, so that is the figure the constructor
        /// shows first.
        /// </summary>
        private enum States
        {
            Donated,
            Collected,
            PersonsServed,
            Hours,
            Activities
        }

        /// <summary>
        /// Maps period name to totals; only the first two entries are read.
        /// </summary>
        private Dictionary<string, ActivityTotals> Totals;
        /// <summary>
        /// Composite format string for the donated and collected amounts, with the amount as
        /// argument 0.
        /// </summary>
        private string AmountFormat;
        private States CurrentState;

        /// <summary>
        /// Totals must hold at least one entry, because building the tile calls First() on it, and
        /// that throws on an empty dictionary.
        /// </summary>
        public TVSAKeyProperties(Dictionary<string, ActivityTotals> totals, string amountFormat)
        {
            Totals = totals;
            AmountFormat = amountFormat;
            Cell.Children.Add(GetCurrentProperties());
        }

        /// <summary>
        /// Builds a fresh grid for CurrentState. The figure and its caption go in the wider left
        /// column. The signed change and the comparison period's name go in the right column, only
        /// when a previous period exists.
        /// </summary>
        private View GetCurrentProperties()
        {
            var current = Totals.First();
            ActivityTotals previous = null;
            string key = null;
            string amount = "?";
            string previousPeriodName = null;
            string growth = "-";
            var color = Color.Gray;
            double growthRatio = 0;

            // With a single entry, previous stays null and the right column is left empty.
            var keys = Totals.Keys.ToArray();
            if (keys.Length > 1)
            {
                previousPeriodName = keys[1];
                Totals.TryGetValue(keys[1], out previous);
            }
            
            Grid grid;
            switch (CurrentState)
            {
                case States.Donated:
                default:
                    {
                        int donated = current.Value.AmountDonated;
                        key = "TVSAKeyProperties.Donated";
                        amount = string.Format(AmountFormat, donated);
                        if (previous != null)
                        {
                            growthRatio = CalculateGrowth(previous.AmountDonated, donated);
                        }
                    }
                    break;

                case States.Collected:
                    {
                        int collected = current.Value.AmountCollected;
                        key = "TVSAKeyProperties.Collected";
                        amount = string.Format(AmountFormat, collected);
                        if (previous != null)
                        {
                            growthRatio = CalculateGrowth(previous.AmountCollected, collected);
                        }
                    }
                    break;

                case States.PersonsServed:
                    {
                        int persons = current.Value.PersonsServed;
                        key = "TVSAKeyProperties.PersonsServed";
                        amount = string.Format("{0:#,0}", persons);
                        if (previous != null)
                        {
                            growthRatio = CalculateGrowth(previous.PersonsServed, persons);
                        }
                    }
                    break;

                case States.Hours:
                    {
                        // Average hours per volunteer, with -1 marking no volunteers. For example,
                        // 120 hours over 8 volunteers gives 15, shown as 15.00, while 0 volunteers
                        // shows ?.
                        double hours = (current.Value.Volunteers > 0) ? ((double)current.Value.HoursWorked / current.Value.Volunteers) : -1;
                        key = "TVSAKeyProperties.Hours";
                        amount = (hours >= 0) ? string.Format("{0:#,0.00}", hours) : "?";
                        if (previous != null)
                        {
                            var previousHours = (previous.Volunteers > 0) ? ((double)previous.HoursWorked / previous.Volunteers) : -1;
                            // A previous average of 0, or the -1 marker, leaves the ratio at 0.
                            if ((hours >= 0) && (previousHours > 0))
                            {
                                growthRatio = CalculateGrowth(previousHours, hours);
                            }
                        }
                    }
                    break;

                case States.Activities:
                    {
                        int activities = current.Value.Activities;
                        key = "TVSAKeyProperties.Activities";
                        amount = activities.ToString();
                        if (previous != null)
                        {
                            growthRatio = CalculateGrowth(previous.Activities, activities);
                        }
                    }
                    break;
            }

            grid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition() { Height = GridLength.Star },
                    new RowDefinition() { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            grid.Children.Add(new Label()
            {
                Text = amount,
                FontSize = 30,
                HorizontalTextAlignment = TextAlignment.Center
            }, 0, 0);
            // The localized caption is a format string that receives the current period's name as
            // argument 0.
            grid.Children.Add(new Label()
            {
                Text = !string.IsNullOrEmpty(key) ? string.Format(Localize.Translate(key), current.Key) : string.Empty,
                FontSize = 16,
                TextColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.Center
            }, 0, 1);

            if (previous != null)
            {
                // The sign is written explicitly, so zero reads +0%. For example, 250 after 200
                // gives 0.25, shown as +25%, and 180 after 200 gives -0.1, formatted from 0.1 as
                // -10%.
                growth = (growthRatio >= 0) ? string.Format("{0:+0%}", growthRatio) : string.Format("{0:-0%}", -growthRatio);
                if (growthRatio > 0)
                {
                    color = Color.Green;
                }
                else if (growthRatio < 0)
                {
                    color = Color.Red;
                }
                grid.Children.Add(new Label()
                {
                    Text = growth,
                    FontSize = 30,
                    TextColor = color,
                    HorizontalTextAlignment = TextAlignment.Center
                }, 1, 0);
                grid.Children.Add(new Label()
                {
                    Text = previousPeriodName,
                    FontSize = 16,
                    TextColor = Color.Gray,
                    HorizontalTextAlignment = TextAlignment.Center
                }, 1, 1);
            }

            // Each rebuilt grid carries its own recognizer, so the replacement tile keeps cycling.
            grid.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(OnTapKeyProperty)
            });
            return grid;
        }

        /// <summary>
        /// Relative change from previousValue; a base of 0.01 or less yields 0 instead of dividing.
        /// </summary>
        private double CalculateGrowth(double previousValue, double currentValue)
        {
            return (previousValue > 0.01) ? ((currentValue - previousValue) / previousValue) : 0;
        }

        /// <summary>
        /// The new view is made transparent first, then the old first child fades out over 200 ms.
        /// The children are swapped, and the new view fades in without being awaited.
        /// </summary>
        private async void OnTapKeyProperty()
        {
            CurrentState = CurrentState.Next();
            var view = GetCurrentProperties();
            await view.FadeTo(0, 0);
            await Cell.Children.First().FadeTo(0, 200);
            Cell.Children.Clear();
            Cell.Children.Add(view);
            view.FadeTo(1, 200);
        }
    }
}
