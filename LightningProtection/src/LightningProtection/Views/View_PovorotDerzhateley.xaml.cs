/*
 * Code-behind for a two-tab window whose two buttons call Action or Action2 on its
 * View_ПоворотДержателей_DC data context. Each tab has a checkbox that switches between two
 * images. The constructor sets the title, centers the window and records the window in the static
 * Instance, which is cleared again when the window closes. After an action, the window closes
 * itself when AppMain.CloseWindows is set.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using LightningProtection.Handlers;
using RevitAsync;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using MeshingGraph.Classes.Extensions;
using Microsoft.Win32;
using DelaunatorSharp;
using Ookii.Dialogs.Wpf;
using LightningProtection.Classes;
using Line = Autodesk.Revit.DB.Line;
using Document = Autodesk.Revit.DB.Document;
using UIDocument = Autodesk.Revit.UI.UIDocument;

namespace LightningProtection.Views
{
    public partial class View_ПоворотДержателей : Window
    {
        /// <summary>
        /// Set by the constructor and cleared by the Closed handler and by the action buttons, so
        /// it refers to the most recently created window until that window closes.
        /// </summary>
        public static View_ПоворотДержателей Instance { get; set; }
        public View_ПоворотДержателей()
        {
            InitializeComponent(); this.Title = AppMain.VELTETEC + " | МЗиЗ - Поворот элементов вокруг оси проводника";
            this.DataContext = new View_ПоворотДержателей_DC();

            RestorePositionOnScreen();
            this.Closed += PovorotDerzhatelView_Closed;
            Instance = this;
            // Setting IsChecked in code does not raise Click, so the two images keep their XAML
            // visibility until the user first clicks a checkbox.
            CBTurnRight.IsChecked = false;
            CB2TurnRight.IsChecked = false;

            CBTurnRight.Click += CBTurnRight_Click;
            CB2TurnRight.Click += CB2TurnRight_Click;

            BtnAction.Click += BtnAction_Click;
            BtnAction2.Click += BtnAction2_Click;
            TControl.SelectionChanged += TControl_SelectionChanged;

            // Starts with the first tab header highlighted, the same opacity pair that
            // TControl_SelectionChanged sets when TI01 is selected.
            TBTI01.Opacity = 1;
            TBTI02.Opacity = 0.5;

            // The alternative colors are merged in only for this one VELTETEC value.
            if (AppMain.VELTETEC.Equals("TELVITEC"))
            {
                AppMain.SetTelvitecColors(Resources.MergedDictionaries);
            }
        }

        /// <summary>
        /// If the selection is not a TabItem, or is neither TI01 nor TI02, the opacities stay as
        /// they were.
        /// </summary>
        private void TControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabItem ti = TControl.SelectedItem as TabItem;
            if (ti != null)
            {
                if (ti == this.TI01)
                {
                    TBTI01.Opacity = 1;
                    TBTI02.Opacity = 0.5;
                }
                if (ti == this.TI02)
                {
                    TBTI01.Opacity = 0.5;
                    TBTI02.Opacity = 1;
                }
            }
        }

        private void CBTurnRight_Click(object sender, RoutedEventArgs e)
        {
            // Exactly one of the two images is visible: checked shows the R image and collapses
            // the other, unchecked does the reverse.
            ImgPovorotR.Visibility = CBTurnRight.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
            ImgPovorot.Visibility = CBTurnRight.IsChecked.Value ? Visibility.Collapsed : Visibility.Visible;
        }

        private void CB2TurnRight_Click(object sender, RoutedEventArgs e)
        {
            Img2PovorotR.Visibility = CB2TurnRight.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
            Img2Povorot.Visibility = CB2TurnRight.IsChecked.Value ? Visibility.Collapsed : Visibility.Visible;
        }

        private void BtnAction_Click(object sender, RoutedEventArgs e)
        {
            // The action runs first and the close check follows. Clearing Instance here repeats
            // what the Closed handler already does on Close.
            var dc = DataContext as View_ПоворотДержателей_DC;
            if (dc != null) dc.Action();

            if (AppMain.CloseWindows)
            {
                this.Close();
                Instance = null;
            }
        }

        private void BtnAction2_Click(object sender, RoutedEventArgs e)
        {
            var dc = DataContext as View_ПоворотДержателей_DC;
            if (dc != null) dc.Action2();

            if (AppMain.CloseWindows)
            {
                this.Close();
                Instance = null;
            }
        }

        private void PovorotDerzhatelView_Closed(object sender, EventArgs e)
        {
            Instance = null;
        }

        /// <summary>
        /// Centers the window in the work area, the screen minus the taskbar. For example, work
        /// area left 0, width 1920 and window width 400 give Left = 0 + 960 - 200 = 760. It reads
        /// Width and Height, so it runs after InitializeComponent.
        /// </summary>
        public void RestorePositionOnScreen()
        {
            try
            {
                Rect parameters = System.Windows.SystemParameters.WorkArea;
                double workAreaWidth = System.Windows.SystemParameters.WorkArea.Width;
                double workAreaHeight = System.Windows.SystemParameters.WorkArea.Height;
                double windowWidth = this.Width;
                double windowHeight = this.Height;

                this.Left = parameters.Left + workAreaWidth / 2 - windowWidth / 2;
                this.Top = parameters.Top + workAreaHeight / 2 - windowHeight / 2;
                this.WindowState = WindowState.Normal;
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
        }


    }// class
}// namespace
