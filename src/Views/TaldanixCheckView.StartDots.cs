#pragma warning disable 436 // Compiled Avalonia XAML files can generate conflicts with types forwarded from mscorlib (https://github.com/AvaloniaUI/Avalonia/issues/7196)
#pragma warning disable 105
#pragma warning disable 8618, 0105
using System;
using System.Linq;
namespace TALDANIX.Check.Views
{
    public partial class TaldanixCheckView : global::Avalonia.Controls.UserControl, global::System.ComponentModel.INotifyPropertyChanged
    {
        public static async global::System.Threading.Tasks.Task ActivateStartDots(global::Avalonia.Controls.Border border, global::Avalonia.Controls.TextBlock control)
        {
            {
                border.Background = new global::Avalonia.Media.SolidColorBrush(global::Avalonia.Media.Color.Parse("#3D3F44"));
                control.Foreground = new global::Avalonia.Media.SolidColorBrush(global::Avalonia.Media.Colors.White);
                global::Avalonia.Controls.DockPanel? grid = (global::Avalonia.Controls.DockPanel?)border.Child;
                if(grid != null)
                {
                    var dots = new global::Avalonia.Controls.DockPanel()
                    {
                        HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Right,
                        Name = "Dots",
                    };
                    dots.Children.Add(new global::Avalonia.Controls.Shapes.Ellipse()
                    {
                        Classes = 
                        {
                            "dot1",
                        },
                        Fill = new global::Avalonia.Media.SolidColorBrush(global::Avalonia.Media.Color.Parse("#E63B3C")),
                        Width = 4,
                        Height = 4,
                        Margin = new global::Avalonia.Thickness(0,0,3,0),
                    });
                    dots.Children.Add(new global::Avalonia.Controls.Shapes.Ellipse()
                    {
                        Classes = 
                        {
                            "dot2",
                        },
                        Fill = new global::Avalonia.Media.SolidColorBrush(global::Avalonia.Media.Color.Parse("#E63B3C")),
                        Width = 4,
                        Height = 4,
                        Margin = new global::Avalonia.Thickness(0,0,3,0),
                    });
                    dots.Children.Add(new global::Avalonia.Controls.Shapes.Ellipse()
                    {
                        Classes = 
                        {
                            "dot3",
                        },
                        Fill = new global::Avalonia.Media.SolidColorBrush(global::Avalonia.Media.Color.Parse("#E63B3C")),
                        Width = 4,
                        Height = 4,
                        Margin = new global::Avalonia.Thickness(0,0,3,0),
                    });
                    grid.Children.Add(dots);
                }
                await global::System.Threading.Tasks.Task.Delay(1);
            }
        }
        public async global::System.Threading.Tasks.Task FinishStartDots(global::Avalonia.Controls.Border border, global::Avalonia.Controls.TextBlock control, global::System.String panelName, global::TALDANIX.Check.Common.Enums.eCheckStatus status)
        {
            {
                global::Avalonia.Controls.DockPanel? grid = (global::Avalonia.Controls.DockPanel?)border.Child;
                var oldDotsStack = grid?.Children.FirstOrDefault(c => c.Name == "Dots");
                if(oldDotsStack != null)
                    grid?.Children.Remove(oldDotsStack);
                {
                    {
                        if(status == global::TALDANIX.Check.Common.Enums.eCheckStatus.Passed)
                        {
                            control.Text = global::TALDANIX.Check.Common.Helpers.EnumHelper<global::TALDANIX.Check.Common.Enums.eCheckStatus>.GetDescription(global::TALDANIX.Check.Common.Enums.eCheckStatus.Passed);
                            control.Foreground = new global::Avalonia.Media.SolidColorBrush(global::Avalonia.Media.Color.Parse("#809D41"));
                            border.Background = new global::Avalonia.Media.SolidColorBrush();
                            this.PassedCount = this.PassedCount + 1;
                        }else if(status == global::TALDANIX.Check.Common.Enums.eCheckStatus.Failed)
                        {
                            control.Text = global::TALDANIX.Check.Common.Helpers.EnumHelper<global::TALDANIX.Check.Common.Enums.eCheckStatus>.GetDescription(global::TALDANIX.Check.Common.Enums.eCheckStatus.Failed);
                            control.Foreground = new global::Avalonia.Media.SolidColorBrush(global::Avalonia.Media.Color.Parse("#E63B3C"));
                            border.Background = new global::Avalonia.Media.SolidColorBrush();
                            AddGetTips(panelName);
                        }else if(status == global::TALDANIX.Check.Common.Enums.eCheckStatus.Warning)
                        {
                            control.Text = global::TALDANIX.Check.Common.Helpers.EnumHelper<global::TALDANIX.Check.Common.Enums.eCheckStatus>.GetDescription(global::TALDANIX.Check.Common.Enums.eCheckStatus.Warning);
                            control.Foreground = new global::Avalonia.Media.SolidColorBrush(global::Avalonia.Media.Color.Parse("#EA6311"));
                            border.Background = new global::Avalonia.Media.SolidColorBrush();
                            AddGetTips(panelName);
                            this.WarningCount = this.WarningCount + 1;
                        }
                        await global::System.Threading.Tasks.Task.Delay(10);
                    }
                }
            }
        }
        private class DynamicSetters_1
            { public static void DynamicSetter_1(global::Avalonia.Controls.Image a, Object c) {
                if(c == global::Avalonia.AvaloniaProperty.UnsetValue)
                {
                    a.SetValue(global::Avalonia.Controls.Image.SourceProperty, global::Avalonia.AvaloniaProperty.UnsetValue);
                }else if(c is global::Avalonia.Data.IBinding)
                {
                    global::Avalonia.Data.IBinding c_ = (global::Avalonia.Data.IBinding)c;
                    a.Bind(global::Avalonia.Controls.Image.SourceProperty, c_);
                }else if(c is global::Avalonia.Media.IImage)
                {
                    a.Source = (global::Avalonia.Media.IImage)c;
                }else if(c == null)
                {
                    a.Source = (global::Avalonia.Media.IImage)c;
                }else
                    throw new System.InvalidCastException();
       }}
    }
}
#pragma warning restore 436 // Compiled Avalonia XAML files can generate conflicts with types forwarded from mscorlib (https://github.com/AvaloniaUI/Avalonia/issues/7196)
#pragma warning restore 105
#pragma warning restore 8618, 0105
