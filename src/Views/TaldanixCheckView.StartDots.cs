/*
 * Shows a check as running and later swaps that for its outcome in a border whose child is a
 * DockPanel footer. ActivateStartDots darkens the border, turns the label white and adds a panel
 * named "Dots" holding three small red ellipses. FinishStartDots then finds that panel by name,
 * removes it, and styles the label by status. It also bumps PassedCount or WarningCount and adds
 * tips through AddGetTips. Activate should run before Finish on the same border. ImageSourceSetter
 * assigns an Image's source from a binding, an image, null or the unset value.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using TALDANIX.Check.Common.Enums;
using TALDANIX.Check.Common.Helpers;

namespace TALDANIX.Check.Views
{
    public partial class TaldanixCheckView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so it changes only the given controls and no view state.
        /// </summary>
        public static async Task ActivateStartDots(Border border, TextBlock control)
        {
            border.Background = new SolidColorBrush(Color.Parse("#3D3F44"));
            control.Foreground = new SolidColorBrush(Colors.White);
            // The cast throws InvalidCastException if the border holds a control that is not a
            // DockPanel, and a null child skips adding the dots.
            DockPanel? footer = (DockPanel?)border.Child;
            if(footer != null)
            {
                // FinishStartDots finds this panel by the name "Dots". If Activate runs twice, two
                // such panels exist and Finish removes only the first.
                var dots = new DockPanel()
                {
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Name = "Dots",
                };
                // All three dots are 4 by 4 with a 3-pixel right margin and differ only in their
                // style class.
                dots.Children.Add(new Ellipse()
                {
                    Classes = 
                    {
                        "dot1",
                    },
                    Fill = new SolidColorBrush(Color.Parse("#E63B3C")),
                    Width = 4,
                    Height = 4,
                    Margin = new Thickness(0,0,3,0),
                });
                dots.Children.Add(new Ellipse()
                {
                    Classes = 
                    {
                        "dot2",
                    },
                    Fill = new SolidColorBrush(Color.Parse("#E63B3C")),
                    Width = 4,
                    Height = 4,
                    Margin = new Thickness(0,0,3,0),
                });
                dots.Children.Add(new Ellipse()
                {
                    Classes = 
                    {
                        "dot3",
                    },
                    Fill = new SolidColorBrush(Color.Parse("#E63B3C")),
                    Width = 4,
                    Height = 4,
                    Margin = new Thickness(0,0,3,0),
                });
                footer.Children.Add(dots);
            }
            // The 1 ms delay makes the call yield once before it completes.
            await Task.Delay(1);
        }
        /// <summary>
        /// Passed increments PassedCount. Warning adds tips and increments WarningCount. Failed
        /// adds tips but touches no counter. Any other status only removes the dots and leaves the
        /// running look in place.
        /// </summary>
        public async Task FinishStartDots(Border border, TextBlock control, string panelName, eCheckStatus status)
        {
            DockPanel? footer = (DockPanel?)border.Child;
            // With a null footer this yields null, so nothing is removed.
            var oldDotsStack = footer?.Children.FirstOrDefault(c => c.Name == "Dots");
            if(oldDotsStack != null)
                footer?.Children.Remove(oldDotsStack);
            if(status == eCheckStatus.Passed)
            {
                control.Text = EnumHelper<eCheckStatus>.GetDescription(eCheckStatus.Passed);
                control.Foreground = new SolidColorBrush(Color.Parse("#809D41"));
                // Replaces the dark running background from ActivateStartDots with a default
                // brush.
                border.Background = new SolidColorBrush();
                this.PassedCount = this.PassedCount + 1;
            }else if(status == eCheckStatus.Failed)
            {
                control.Text = EnumHelper<eCheckStatus>.GetDescription(eCheckStatus.Failed);
                control.Foreground = new SolidColorBrush(Color.Parse("#E63B3C"));
                border.Background = new SolidColorBrush();
                AddGetTips(panelName);
            }else if(status == eCheckStatus.Warning)
            {
                control.Text = EnumHelper<eCheckStatus>.GetDescription(eCheckStatus.Warning);
                control.Foreground = new SolidColorBrush(Color.Parse("#EA6311"));
                border.Background = new SolidColorBrush();
                AddGetTips(panelName);
                this.WarningCount = this.WarningCount + 1;
            }
            await Task.Delay(10);
        }
        private class ImageSourceSetter
        {
            public static void SetSource(Image image, object value)
            {
                // The unset value is tested before the type checks. A null value fails both `is`
                // patterns and falls through to its own branch, and any other value throws
                // InvalidCastException.
                if(value == AvaloniaProperty.UnsetValue)
                {
                    image.SetValue(Image.SourceProperty, AvaloniaProperty.UnsetValue);
                }else if(value is IBinding binding)
                {
                    image.Bind(Image.SourceProperty, binding);
                }else if(value is IImage source)
                {
                    image.Source = source;
                }else if(value == null)
                {
                    image.Source = null;
                }else
                    throw new InvalidCastException();
            }
        }
    }
}
