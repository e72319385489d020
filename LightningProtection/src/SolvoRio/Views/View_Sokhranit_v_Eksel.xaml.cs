/*
 * A WPF window that opens centred on the screen under the mouse cursor and passes its two button
 * clicks to its data-context object. Creating it stores it in the static Instance, and closing it
 * clears that reference. The action button may also close the window, depending on
 * AppMain.CloseWindows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;
using Forms = System.Windows.Forms;
using System.Drawing;

namespace SolvoRio.Views;
/// <summary>
/// Логика взаимодействия для View_Сохранить_в_Эксель.xaml
/// </summary>
public partial class View_Сохранить_в_Эксель : Window
{
    public static IntPtr REVIT_WINDOW { get; set; }
    public static View_Сохранить_в_Эксель Instance { get; set; } = null;

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    public View_Сохранить_в_Эксель()
    {
        InitializeComponent();
        //Установим окну ViewModel
        DataContext = new View_Сохранить_в_Эксель_DC();
        Title = AppMain.VELTETEC + " | МЗиЗ - Сохранить спецификацию";
        // Runs after InitializeComponent because it reads the window's Width and Height.
        RestorePositionOnScreen();
        Closed += onClosed;
        Instance = this;

        BtnAction.Click += BtnActione_Click;
        BtnFilter.Click += BtnFilter_Click;
    }
    void BtnFilter_Click(object sender, RoutedEventArgs e)
    {
        if(DataContext is View_Сохранить_в_Эксель_DC dc)
        {
            dc.SetItemsToComboBox();
        }
    }
    void BringToFront(IntPtr window)
    {
        SetForegroundWindow(window);
    }

    void BtnActione_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is View_Сохранить_в_Эксель_DC dc)
        {
            dc.Action();
        }
        // The window closes only when this application-wide flag is set. Otherwise it stays open
        // after the action runs.
        if (AppMain.CloseWindows)
        {
            Close();
            Instance = null;
        }
    }
    private void onClosed(object? sender, System.EventArgs e)
    {
        Instance = null;
    }
    /// <summary>
    /// Метод для установки окна на экран, где находится курсор
    /// </summary>
    public void RestorePositionOnScreen()
    {
        try
        {
            var scr = Forms.Screen.FromPoint(Forms.Cursor.Position);
            if (scr is not null)
            {
                double widthWindow = Width;
                double heightWindow = Height;
                Rectangle r = scr.WorkingArea;
                double scaleX = 1.0, scaleY = 1.0;
                // The desktop DPI turns the working area from pixels into WPF device-independent
                // units. At 144 DPI the scale is 1.5, so a working area 1920 pixels wide becomes
                // 1280 units.
                using (var g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    scaleX = g.DpiX / 96.0;
                    scaleY = g.DpiY / 96.0;
                }
                double wScr = scr.WorkingArea.Size.Width / scaleX;
                double hScr = scr.WorkingArea.Size.Height / scaleY;


                // Centres the window on that screen. With r.Left at 0, wScr at 1280 and a window
                // width of 400, Left becomes 0 + 640 − 200 = 440.
                Left = r.Left / scaleX + (wScr / 2) - (widthWindow / 2);
                Top = r.Top / scaleY + (hScr / 2) - (heightWindow / 2);

                WindowState = WindowState.Normal;
            }
        }
        catch (Exception ex)
        {
            // Any error is logged, and the window keeps its default position.
            AppMain.LoggerShow(ex.ToString());
        }
    }
}
