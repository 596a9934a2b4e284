/*
 * Toolbar handlers for a chart control. Zoom and pan form one pair of mutually exclusive mouse
 * modifiers, and crosshair and rollover form another. Each handler flips its modifier's IsEnabled
 * and repaints its own button as highlighted (opaque light-blue fill, blue border) or unpressed
 * (fully transparent brushes). Switching one modifier on switches its partner off, but switching
 * it off leaves the partner alone, so a pair can end up with both off. The static fields are
 * shared by every RunWave instance.
 */
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;

namespace BeldeRio
{
    public partial class RunWave : UserControl
    {
        /// <summary>
        /// Static, so a change made through any RunWave instance is seen by all of them; the model
        /// starts as an empty string and the address as 0.
        /// </summary>
        public static double SampleTime = 0.125;
        public static string curDeviceModel = "";
        public static int curDeviceAddress = 0;

        #region 其他按钮控制

        #region 放大、拖动划线
        //放大
        private void EnableZoom_Click(object sender, RoutedEventArgs e)
        {
            // Off branch: alpha 0x00 makes both brushes fully transparent, so the button looks
            // unpressed.
            if (RubberBandModifier.IsEnabled == true)
            {
                EnableZoom.Background = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
                EnableZoom.BorderBrush = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
                RubberBandModifier.IsEnabled = false;
            }
            else
            {
                // On branch: highlight this button, then disable pan and clear its brushes, so
                // only one drag mode acts on the chart at a time.
                EnableZoom.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0xC2, 0xE0, 0xFF));
                EnableZoom.BorderBrush = new SolidColorBrush(Color.FromArgb(0xFF, 0x33, 0x99, 0xFF));
                RubberBandModifier.IsEnabled = true;
                EnablePan.Background = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
                EnablePan.BorderBrush = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
                zoomPanModifier.IsEnabled = false;
            }
        }

        //拖动
        private void EnablePan_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of EnableZoom_Click: the same pattern with the roles of pan and rubber-band
            // zoom swapped.
            if (zoomPanModifier.IsEnabled == true)
            {
                EnablePan.Background = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
                EnablePan.BorderBrush = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
                zoomPanModifier.IsEnabled = false;
            }
            else
            {
                // Turning pan on forces rubber-band zoom off; for example, clicking pan while zoom
                // is active leaves pan on and zoom off, with only the pan button highlighted.
                EnablePan.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0xC2, 0xE0, 0xFF));
                EnablePan.BorderBrush = new SolidColorBrush(Color.FromArgb(0xFF, 0x33, 0x99, 0xFF));
                zoomPanModifier.IsEnabled = true;
                EnableZoom.Background = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
                EnableZoom.BorderBrush = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
                RubberBandModifier.IsEnabled = false;
            }
        }
        #endregion

        #region 十字叉 划线滚动
        //十字叉显示
        private void AxisCrossHair_Click(object sender, RoutedEventArgs e)
        {
            // The test is on false here, unlike the zoom and pan handlers, so the first branch is
            // the one that turns the modifier on.
            if (CrossHairModifier.IsEnabled == false)
            {
                AxisCrossHair.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0xC2, 0xE0, 0xFF));
                AxisCrossHair.BorderBrush = new SolidColorBrush(Color.FromArgb(0xFF, 0x33, 0x99, 0xFF));
                CrossHairModifier.IsEnabled = true;
                // Crosshair and rollover both track the mouse, so enabling the crosshair disables
                // rollover and clears its highlight.
                Rollover.Background = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
                Rollover.BorderBrush = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
                rolloverModifier.IsEnabled = false;
            }
            else
            {
                // Turning the crosshair off does not re-enable rollover; both stay off until one
                // is clicked again.
                AxisCrossHair.Background = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
                AxisCrossHair.BorderBrush = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
                CrossHairModifier.IsEnabled = false;
            }
        }

        //划线滚动
        private void Rollover_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of AxisCrossHair_Click: enabling rollover disables the crosshair.
            if (rolloverModifier.IsEnabled == false)
            {
                Rollover.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0xC2, 0xE0, 0xFF));
                Rollover.BorderBrush = new SolidColorBrush(Color.FromArgb(0xFF, 0x33, 0x99, 0xFF));
                rolloverModifier.IsEnabled = true;
                AxisCrossHair.Background = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
                AxisCrossHair.BorderBrush = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
                CrossHairModifier.IsEnabled = false;
            }
            else
            {
                Rollover.Background = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
                Rollover.BorderBrush = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
                rolloverModifier.IsEnabled = false;
            }
        }
        #endregion

        #region 全部查看
        //全部查看
        void ZoomToExtents_Click(object sender, RoutedEventArgs e)
        {
            // Animates the axes over 1.5 s so that all data fits in view; the enabled modifiers
            // and button highlights are left as they are.
            sciChart.AnimateZoomExtents(TimeSpan.FromMilliseconds(1500));
        }
        #endregion

        #region 工具栏

        void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            // FindName searches the applied control template, so this runs on Loaded, after the
            // template has been applied.
            var toolBar = sender as ToolBar;

            // OverflowGrid is a named part of the standard WPF ToolBar template; collapsing it
            // hides the overflow arrow. The null check skips this step when a template has no such
            // part.
            var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }

            // Zero margin lets the items panel fill the space the template reserves around it; it
            // is skipped if the part is absent.
            var mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;
            if (mainPanelBorder != null)
            {
                mainPanelBorder.Margin = new Thickness(0);
            }
        }
        #endregion

        #endregion
    }
}
