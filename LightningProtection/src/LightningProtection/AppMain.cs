/*
 * Registers a Revit external application that builds a ribbon tab of panels and push buttons bound
 * to command classes in this assembly, and then asks an update server whether a newer build exists
 * for the running Revit version. OnStartup finds or creates each panel by name, adds its buttons,
 * paints a logo onto the first panel through the underlying Autodesk.Windows panel, and subscribes
 * to ApplicationInitialized, whose handler calls Check. Check posts the user name and Revit
 * version as JSON and, on a newer matching release, fills the static update fields (IsUpdate,
 * NewVersion, DownloadPathNewVersionFile). Because Check runs asynchronously after startup, code
 * reading those fields may still see their defaults. The class also holds shared static helpers:
 * message windows on their own STA threads, a logging wrapper, the data folder paths, two colour
 * palettes for WPF resource dictionaries, and global settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Autodesk.Windows;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using System.Reflection;
using Newtonsoft.Json;
using System.IO;
using System.Threading;
using System.Windows;
using ApplicationServices = Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using System.Windows.Media.TextFormatting;
using static OfficeOpenXml.ExcelErrorValue;
using DelaunatorSharp;
using static DelaunatorSharp.Delaunator;
using UIFramework;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI.Selection;
using RibbonPanel = Autodesk.Revit.UI.RibbonPanel;

namespace LightningProtection
{
    public class AppMain : IExternalApplication
    {     
        /// <summary>
        /// Holds the startup application object so the ApplicationInitialized subscription at the
        /// end of OnStartup can be made through it.
        /// </summary>
        UIControlledApplication UICntrlApp { get; set; }

        public Result OnStartup(UIControlledApplication uiCtrlApp)
        {
            // Expired always returns false here, so startup always goes on to build the ribbon; a
            // true result would skip every panel and button while still reporting success.
            if (Expired())
            {
                return Result.Succeeded;
            }

            // The assembly name prefixes every button's internal name, so two assemblies adding
            // buttons to the same tab do not clash on names.
            string ass_name = Assembly.GetExecutingAssembly().GetName().Name;

            UICntrlApp = uiCtrlApp;

            // CreateRibbonTab throws when a tab with this name already exists, so the exception is
            // swallowed and the existing tab is reused.
            try
            {
                // Вкладка  = 1 шт.
                uiCtrlApp.CreateRibbonTab(TabName);
            }
            catch (Exception) { }

            // The panel list is read once, before any panel is created here, so each later lookup
            // only finds panels that already existed on the tab; the panel names used below are
            // all distinct, so none is created twice in one run.
            List<RibbonPanel> ribbonPanelsTemp = uiCtrlApp.GetRibbonPanels(TabName);

            RibbonPanel ribbonPanel = null;
            Autodesk.Windows.RibbonPanel awRibbonPanel = null;

            bool isFind = false;

            string name = "0";
            string cmdClass = "";

            // 🗲 Молниезащита
            name = "    VELTETEC    ";
            ribbonPanel = null;
            isFind = false;
            // The loop does not stop at a match, so if several panels share the name, the last one
            // wins; when none matches, a new panel is created at the end of the tab.
            foreach (RibbonPanel panel in ribbonPanelsTemp)
            {
                if (panel.Name == name)
                {
                    isFind = true;
                    ribbonPanel = panel;
                }
            }
            if (!isFind)
                ribbonPanel = uiCtrlApp.CreateRibbonPanel(TabName, name);

            // This first panel gets no buttons, only a background image, so it needs the
            // Autodesk.Windows panel behind the Revit wrapper; a null result is logged and the
            // image is skipped.
            awRibbonPanel = GetAdWindowsRibbonPanel(ribbonPanel);

            if (awRibbonPanel != null)
            {
                try
                {
                    // The logo is pinned to the top-left corner, and UniformToFill scales it to
                    // cover the whole panel, cropping whatever overflows on the right or bottom.
                    System.Windows.Media.ImageBrush backgroundBrush = new System.Windows.Media.ImageBrush();
                    backgroundBrush.ImageSource = IconFactory.logo72;
                    backgroundBrush.AlignmentX = System.Windows.Media.AlignmentX.Left;
                    backgroundBrush.AlignmentY = System.Windows.Media.AlignmentY.Top;
                    backgroundBrush.Stretch = System.Windows.Media.Stretch.UniformToFill;
                    awRibbonPanel.CustomPanelBackground = backgroundBrush;
                }
                catch (Exception e) {LoggerShow(e.ToString()); }
            }
            else
                LoggerShow("awRibbonPanel пуст");



            name = "Управление";
            ribbonPanel = null;
            isFind = false;
            foreach (RibbonPanel panel in ribbonPanelsTemp)
            {
                if (panel.Name == name)
                {
                    isFind = true;
                    ribbonPanel = panel;
                }
            }
            if (!isFind)
                ribbonPanel = uiCtrlApp.CreateRibbonPanel(TabName, name);

            // Each button name must be unique on the ribbon; the class name string is the full
            // type name of a command in this assembly and is resolved by Revit only when the
            // button is pressed, so a mistyped name shows up at click time, not at startup.
            cmdClass = ass_name + "_Com_0_Load_Types_BtnData";
            PushButtonData BtnCom_0_CurrentSettings = new PushButtonData(cmdClass, "Загрузить\nтипы и сем-ва",
                Assembly.GetExecutingAssembly().Location, "LightningProtection.ExCom_0_ЗагрузкаСемейств");
            // Every button shares the same tooltip image and small icon; only the large image and
            // the text differ between buttons.
            BtnCom_0_CurrentSettings.ToolTipImage = IconFactory.big_logo;
            BtnCom_0_CurrentSettings.LargeImage = IconFactory.icon32_load_fams;
            BtnCom_0_CurrentSettings.Image = IconFactory.icon16_logo;
            BtnCom_0_CurrentSettings.ToolTip = "";
            PushButton button0_LoadProject = ribbonPanel.AddItem(BtnCom_0_CurrentSettings) as PushButton;

            cmdClass = ass_name + "_Com_0_CurrentSettings_BtnData";
            PushButtonData BtnCom_0_Setting = new PushButtonData(cmdClass, "Настройки\nпо умолчанию",
                Assembly.GetExecutingAssembly().Location, "LightningProtection.ExCom_0_НастройкиПроводников");
            BtnCom_0_Setting.ToolTipImage = IconFactory.big_logo;
            BtnCom_0_Setting.LargeImage = IconFactory.icon32_choose_initial;
            BtnCom_0_Setting.Image = IconFactory.icon16_logo;
            BtnCom_0_Setting.ToolTip = "";
            PushButton button0_Settings = ribbonPanel.AddItem(BtnCom_0_Setting) as PushButton;

            name = "Моделирование 🗲 молниеприемников";
            ribbonPanel = null;
            isFind = false;
            foreach (RibbonPanel panel in ribbonPanelsTemp)
            {
                if (panel.Name == name)
                {
                    isFind = true;
                    ribbonPanel = panel;
                }
            }
            if (!isFind)
                ribbonPanel = uiCtrlApp.CreateRibbonPanel(TabName, name);

            // This button and the one below share the caption "Одиночный\nпроводник" with the
            // earth panel's first button; they stay distinct through their internal names (_LP_
            // versus _GP_ prefixes) and their command classes.
            PushButtonData B_1_Proc_2 = new PushButtonData(ass_name + "_LP_1_MMPS_2_BtnData", "Одиночный\nпроводник",
                Assembly.GetExecutingAssembly().Location, "LightningProtection.ExCom_01_ОдиночныйПроводник");
            B_1_Proc_2.ToolTipImage = IconFactory.big_logo;
            B_1_Proc_2.LargeImage = IconFactory.icon32_lone_conductor;
            B_1_Proc_2.Image = IconFactory.icon16_logo;
            // The tooltip is filled in only for some buttons; the empty strings elsewhere leave
            // those buttons with just the tooltip image.
            B_1_Proc_2.ToolTip = "Создать проводник молниеприемной сетки или токоотвод с выбранным типом на указанной высоте";
            PushButton button11 = ribbonPanel.AddItem(B_1_Proc_2) as PushButton;
            

            PushButtonData B_1_Proc_1 = new PushButtonData(ass_name + "_LP_1_MMPS_1_BtnData", "Создать \nпо контуру",
                Assembly.GetExecutingAssembly().Location, "LightningProtection.ExCom_LP_1_Create_New_Ducts_Area");
            B_1_Proc_1.ToolTipImage = IconFactory.big_logo;
            B_1_Proc_1.LargeImage = IconFactory.icon32_area_conductors;
            B_1_Proc_1.Image = IconFactory.icon16_logo;
            B_1_Proc_1.ToolTip = "";
            PushButton button5 = ribbonPanel.AddItem(B_1_Proc_1) as PushButton;

            PushButtonData BtnCom_1_Mache = new PushButtonData(ass_name + "_LP_2_VMPM_BtnData", "Вставка\nМП мачты",
                Assembly.GetExecutingAssembly().Location, "LightningProtection.ExCom_03_ВставкаМачты");
            BtnCom_1_Mache.ToolTipImage = IconFactory.big_logo;
            BtnCom_1_Mache.LargeImage = IconFactory.icon32_lp_machta_molpriem;
            BtnCom_1_Mache.Image = IconFactory.icon16_logo;
            BtnCom_1_Mache.ToolTip = "";
            PushButton Button1_2_VMPM = ribbonPanel.AddItem(BtnCom_1_Mache) as PushButton;

            PushButtonData BtnCom_1_Holders = new PushButtonData(ass_name + "_LP_3_RD_1_BtnData", "Расстановка\nдержателей",
                Assembly.GetExecutingAssembly().Location, "LightningProtection.ExCom_04_РасстановкаДержателей");
            BtnCom_1_Holders.ToolTipImage = IconFactory.big_logo;
            BtnCom_1_Holders.LargeImage = IconFactory.icon32_lp_derzhatel;
            BtnCom_1_Holders.Image = IconFactory.icon16_logo;
            BtnCom_1_Holders.ToolTip = "";
            PushButton Button1_3_RD_1 = ribbonPanel.AddItem(BtnCom_1_Holders) as PushButton;

            PushButtonData BtnCom_2_Compensator = new PushButtonData(ass_name + "_LP_6_RC_BtnData", "Расставить\nкомпенсаторы",
                Assembly.GetExecutingAssembly().Location, "LightningProtection.ExCom_05_РасстановкаКомпенсаторов");
            BtnCom_2_Compensator.ToolTipImage = IconFactory.big_logo;
            BtnCom_2_Compensator.LargeImage = IconFactory.icon32_lp_compensator;
            BtnCom_2_Compensator.Image = IconFactory.icon16_logo;
            BtnCom_2_Compensator.ToolTip = "";
            PushButton button4 = ribbonPanel.AddItem(BtnCom_2_Compensator) as PushButton;

            PushButtonData BtnCom_3_PovorotDerzhatel = new PushButtonData(ass_name + "_LP_4_RD_BtnData", "Поворот\nдержателя",
                Assembly.GetExecutingAssembly().Location, "LightningProtection.ExCom_06_ПоворотДержателей");
            BtnCom_3_PovorotDerzhatel.ToolTipImage = IconFactory.big_logo;
            BtnCom_3_PovorotDerzhatel.LargeImage = IconFactory.icon32_lp_derzhatel_povorot;
            BtnCom_3_PovorotDerzhatel.Image = IconFactory.icon16_logo;
            BtnCom_3_PovorotDerzhatel.ToolTip = "";
            PushButton button4_1_RD = ribbonPanel.AddItem(BtnCom_3_PovorotDerzhatel) as PushButton;




            // The panels appear on the tab in the order they are created here, so moving one of
            // these blocks changes the panel order on a fresh ribbon.
            name = "Моделирование ╧ заземления";
            ribbonPanel = null;
            isFind = false;
            foreach (RibbonPanel panel in ribbonPanelsTemp)
            {
                if (panel.Name == name)
                {
                    isFind = true;
                    ribbonPanel = panel;
                }
            }
            if (!isFind)
                ribbonPanel = uiCtrlApp.CreateRibbonPanel(TabName, name);


            PushButtonData BtnCom_2_AddCabel = new PushButtonData(ass_name + "_GP_1_MMPS_2_BtnData", "Одиночный\nпроводник",
                Assembly.GetExecutingAssembly().Location, "LightningProtection.ExCom_01_ОдиночныйПроводникЗаземления");
            BtnCom_2_AddCabel.ToolTipImage = IconFactory.big_logo;
            BtnCom_2_AddCabel.LargeImage = IconFactory.icon32_lone_conductor_z;
            BtnCom_2_AddCabel.Image = IconFactory.icon16_logo;
            BtnCom_2_AddCabel.ToolTip = "Создать проводник контура заземления с выбранным типом на указанной высоте";
            PushButton button12 = ribbonPanel.AddItem(BtnCom_2_AddCabel) as PushButton;
            

            PushButtonData Button3_AddCabelToContour = new PushButtonData(ass_name + "_GP_1_MMPS_1_BtnData", "Создать \nпо контуру",
                Assembly.GetExecutingAssembly().Location, "LightningProtection.ExCom_02_ПроводникиПоКонтуруЗаземления");
            Button3_AddCabelToContour.ToolTipImage = IconFactory.big_logo;
            Button3_AddCabelToContour.LargeImage = IconFactory.icon32_area_conductors_z;
            Button3_AddCabelToContour.Image = IconFactory.icon16_logo;
            Button3_AddCabelToContour.ToolTip = "";
            PushButton button6 = ribbonPanel.AddItem(Button3_AddCabelToContour) as PushButton;

            PushButtonData BtnCom_2_Holders_contour = new PushButtonData(ass_name + "_Gr_2_PSZ_BtnData", "Стержни\nзаземления",
                                  Assembly.GetExecutingAssembly().Location, "LightningProtection.ExCom_07_ВставкаЗаземлителей");
            BtnCom_2_Holders_contour.ToolTipImage = IconFactory.big_logo;
            BtnCom_2_Holders_contour.LargeImage = IconFactory.icon32_zz_zazemlitel;
            BtnCom_2_Holders_contour.Image = IconFactory.icon16_logo;
            BtnCom_2_Holders_contour.ToolTip = "";
            PushButton Button1_3_Holders_contour = ribbonPanel.AddItem(BtnCom_2_Holders_contour) as PushButton;

            PushButtonData BtnCom_2_Schina = new PushButtonData(ass_name + "_Gr_4_PEUP_BtnData", "Шина\nзаземления",
                Assembly.GetExecutingAssembly().Location, "LightningProtection.ExCom_08_ВставкаШины");
            BtnCom_2_Schina.ToolTipImage = IconFactory.big_logo;
            BtnCom_2_Schina.LargeImage = IconFactory.icon32_zz_schina;
            BtnCom_2_Schina.Image = IconFactory.icon16_logo;
            BtnCom_2_Schina.ToolTip = "";
            PushButton button8 = ribbonPanel.AddItem(BtnCom_2_Schina) as PushButton;


            name = "Расчет";
            ribbonPanel = null;
            isFind = false;
            foreach (RibbonPanel panel in ribbonPanelsTemp)
            {
                if (panel.Name == name)
                {
                    isFind = true;
                    ribbonPanel = panel;
                }
            }
            if (!isFind)
                ribbonPanel = uiCtrlApp.CreateRibbonPanel(TabName, name);

            // The internal names built here also feed GetButton's lookup key, so renaming one
            // breaks any caller that searches for the button by its old name.
            PushButtonData BtnCom_4_RZZ = new PushButtonData(ass_name + "_LP_5_RZZ_BtnData", "Зоны\nзащиты",
                Assembly.GetExecutingAssembly().Location, "LightningProtection.ExCom_09_РасчетЗонЗащиты");
            BtnCom_4_RZZ.ToolTipImage = IconFactory.big_logo;
            BtnCom_4_RZZ.LargeImage = IconFactory.icon32_raschet_zon_zaschiti;
            BtnCom_4_RZZ.Image = IconFactory.icon16_logo;
            BtnCom_4_RZZ.ToolTip = "";
            PushButton B_1_Proc_erasd = ribbonPanel.AddItem(BtnCom_4_RZZ) as PushButton;

            PushButtonData RFZ = new PushButtonData(ass_name + "_Gr_6_RFZ_BtnData", "Сопротивление\nзаземлителя",
                Assembly.GetExecutingAssembly().Location, "LightningProtection.ExCom_10_РасчетСопротивления");
            RFZ.ToolTipImage = IconFactory.big_logo;
            RFZ.LargeImage = IconFactory.icon32_raschet_zazemlenia;
            RFZ.Image = IconFactory.icon16_logo;
            RFZ.ToolTip = "";
            PushButton rfz_button = ribbonPanel.AddItem(RFZ) as PushButton;

            name = "Спецификации";
            ribbonPanel = null;
            isFind = false;
            foreach (RibbonPanel panel in ribbonPanelsTemp)
            {
                if (panel.Name == name)
                {
                    isFind = true;
                    ribbonPanel = panel;
                }
            }
            if (!isFind)
                ribbonPanel = uiCtrlApp.CreateRibbonPanel(TabName, name);

            PushButtonData BtnCom_4_Spec = new PushButtonData(ass_name + "_Com_ПодготовитьСпеку_BtnData", "Сформировать\nспецификацию",
                Assembly.GetExecutingAssembly().Location, "LightningProtection.ExCom_11_ПодготовитьСпеку");
            BtnCom_4_Spec.ToolTipImage = IconFactory.big_logo;
            BtnCom_4_Spec.LargeImage = IconFactory.icon32_spec;
            BtnCom_4_Spec.Image = IconFactory.icon16_logo;
            BtnCom_4_Spec.ToolTip = "Создать новую спецификацию";
            PushButton button21 = ribbonPanel.AddItem(BtnCom_4_Spec) as PushButton;

            PushButtonData BtnCom_4_Spec_Refresh = new PushButtonData(ass_name + "_Com_Обновить_Спеку_BtnData", "Обновить\nспецификацию",
                Assembly.GetExecutingAssembly().Location, "LightningProtection.ExCom_11_1_ОбновитьСпеку");
            BtnCom_4_Spec_Refresh.ToolTipImage = IconFactory.big_logo;
            BtnCom_4_Spec_Refresh.LargeImage = IconFactory.icon32_spec_refresh;
            BtnCom_4_Spec_Refresh.Image = IconFactory.icon16_logo;
            BtnCom_4_Spec_Refresh.ToolTip = "Обновить параметры элементов спецификации";
            PushButton button22 = ribbonPanel.AddItem(BtnCom_4_Spec_Refresh) as PushButton;

            PushButtonData BtnCom_5_SpecToExcel = new PushButtonData(ass_name + "_Com_СпекаЭксель_BtnData", "Сохранить\nв Excel",
                Assembly.GetExecutingAssembly().Location, "LightningProtection.ExCom_12_СпекаЭксель");
            BtnCom_5_SpecToExcel.ToolTipImage = IconFactory.big_logo;
            BtnCom_5_SpecToExcel.LargeImage = IconFactory.icon32_excel;
            BtnCom_5_SpecToExcel.Image = IconFactory.icon16_logo;
            BtnCom_5_SpecToExcel.ToolTip = "Экспортировать спецификацию из Ревита в формат Эксель";
            PushButton button23 = ribbonPanel.AddItem(BtnCom_5_SpecToExcel) as PushButton;



            name = "Информация";
            ribbonPanel = null;
            isFind = false;
            foreach (RibbonPanel panel in ribbonPanelsTemp)
            {
                if (panel.Name == name)
                {
                    isFind = true;
                    ribbonPanel = panel;
                }
            }
            if (!isFind)
                ribbonPanel = uiCtrlApp.CreateRibbonPanel(TabName, name);

            PushButtonData BtnCom_7_Info = new PushButtonData(ass_name + "_Com_Обновить_BtnData", "Обновление\nплагина",
                 Assembly.GetExecutingAssembly().Location, "LightningProtection.ExCom_20_Обновить");
            BtnCom_7_Info.ToolTipImage = IconFactory.big_logo;
            BtnCom_7_Info.LargeImage = IconFactory.icon32_update;
            BtnCom_7_Info.Image = IconFactory.icon16_logo;
            BtnCom_7_Info.ToolTip = "Информация о плагине";
            PushButton button17 = ribbonPanel.AddItem(BtnCom_7_Info) as PushButton;

            // The async task helper is initialised here during startup, before any command that
            // relies on it can run.
            RevitAsync.RevitTask.Initialize(uiCtrlApp);

            // Subscribing instead of calling Check directly delays the server contact until Revit
            // has finished starting up, so the request does not hold up the ribbon build.
            UICntrlApp.ControlledApplication.ApplicationInitialized += ControlledApplication_ApplicationInitialized;
            return Result.Succeeded;
        }

        /// <summary>
        /// The sender is the Revit application object; it is wrapped in a UIApplication so Check
        /// can read the user name, version number and active document.
        /// </summary>
        private void ControlledApplication_ApplicationInitialized(object sender, ApplicationInitializedEventArgs e)
        {
            if (sender != null)
            {
                var UIapp = new UIApplication(sender as Autodesk.Revit.ApplicationServices.Application);
                if (UIapp == null)
                    return;

                Check(UIapp);

            }
        }

        public Result OnShutdown(UIControlledApplication uiCtrlApp)
        {
            return Result.Succeeded;
        }

        public static Autodesk.Windows.RibbonPanel? FindRibbonPanelByName(string panelName)
        {
            // Получаем доступ к RibbonControl
            RibbonControl ribbonControl = ComponentManager.Ribbon;
            foreach (Autodesk.Windows.RibbonTab ribbonTab in ribbonControl.Tabs)
            {

                foreach (Autodesk.Windows.RibbonPanel ribbonPanel in ribbonTab.Panels)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Reflection over non-public instance members of the Revit wrapper finds the first field
        /// whose type's short name is "RibbonPanel", then falls back to properties; the result is
        /// null when neither is found, when the value is of another type, or when reflection throws
        /// (logged).
        /// </summary>
        public static Autodesk.Windows.RibbonPanel? GetAdWindowsRibbonPanel(Autodesk.Revit.UI.RibbonPanel revitRibbonPanel)
        {
            try
            {
                // Попытка получить поле 'ribbonPanel' через рефлексию
                var field = revitRibbonPanel.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                                            .FirstOrDefault(f => f.FieldType.Name == "RibbonPanel");

                if (field != null)
                {
                    // The "as" cast returns null rather than throwing if the field holds some
                    // other type that happens to be named RibbonPanel.
                    var awRibbonPanel = field.GetValue(revitRibbonPanel) as Autodesk.Windows.RibbonPanel;
                    return awRibbonPanel;
                }

                // Если поле не найдено, попробуем получить свойство через рефлексию
                var property = revitRibbonPanel.GetType().GetProperties(BindingFlags.NonPublic | BindingFlags.Instance)
                                               .FirstOrDefault(p => p.PropertyType.Name == "RibbonPanel");

                if (property != null)
                {
                    var awRibbonPanel = property.GetValue(revitRibbonPanel) as Autodesk.Windows.RibbonPanel;
                    return awRibbonPanel;
                }
            }
            catch (Exception ex)
            {
                LoggerShow("Ошибка при получении RibbonPanel: ", ex);
            }
            return null;
        }

        /// <summary>
        /// Метод отображения информационного окна с индикатором выполнения прогресса (фоновый поток, - так надо для windows формы)
        /// </summary>
        /// <param name="message"></param>
        /// <param name="progress"></param>
        public static void ShowInformView(string message, int progress)
        {
            try
            {
                // Each call starts its own thread with its own WPF dispatcher, so the window runs
                // independently of Revit's UI thread and the caller returns at once; several calls
                // give several threads and windows.
                var thr = new Thread(() =>
                {
                    var view = new LightningProtection.Views.InformView(message, progress, true);
                    // The view is built before this line and receives the message as passed; the
                    // null check only guards the length measurement that follows.
                    if (message == null) message = string.Empty;
                    int l = message.Length;
                    // The width grows with message length: 100 characters leaves the default
                    // width, 200 gives 450, 300 passes both tests and ends at 600 because the
                    // second assignment wins.
                    if (l > 150) { view.Width = 450; }
                    if (l > 250) { view.Width = 600; }
                    view.Show();
                    // Dispatcher.Run pumps this thread's message loop so the window stays
                    // responsive; it blocks until the dispatcher is shut down, which keeps the
                    // thread alive for the window's lifetime.
                    System.Windows.Threading.Dispatcher.Run();
                });
                // WPF windows require a single-threaded apartment, so the apartment state must be
                // set before Start.
                thr.SetApartmentState(ApartmentState.STA);
                // A background thread does not keep the process alive, so an open window will not
                // stop Revit from exiting.
                thr.IsBackground = true;
                thr.Start();
            }
            catch (Exception ex)
            {
                LoggerShow("ошибка в ShowInformView(): ", ex);
            }
        }

        /// <summary>
        /// Метод отображения информационного окна (фоновый поток, - так надо для windows формы)
        /// </summary>
        /// <param name="message"></param>
        public static void ShowInformView(string message)
        {
            try
            {
                var thr = new Thread(() =>
                {
                    // Same window handling as the overload above, but with progress fixed at 0 and
                    // the third constructor argument false.
                    var view = new LightningProtection.Views.InformView(message, 0, false);
                    if (message == null) message = string.Empty;
                    int l = message.Length;
                    if (l > 150) { view.Width = 450; }
                    if (l > 250) { view.Width = 600; }
                    view.Show();
                    System.Windows.Threading.Dispatcher.Run();
                });
                thr.SetApartmentState(ApartmentState.STA);
                thr.IsBackground = true;
                thr.Start();
            }
            catch (Exception ex)
            {
                LoggerShow("ошибка в ShowInformView(): ", ex);
            }
        }

        /// <summary>
        /// Метод отображения информационного окна (фоновый потом, - так надо для windows формы)
        /// </summary>
        /// <param name="message"></param>
        public static void ShowError(string message)
        {
            try
            {
                var thr = new Thread(() =>
                {
                    // Uses the error view instead of the inform view, with the same thread setup
                    // and the same width thresholds.
                    var view = new LightningProtection.Views.ErrorView(message);
                    if (message == null) message = string.Empty;
                    int l = message.Length;
                    if (l > 150) { view.Width = 450;}
                    if (l > 250) { view.Width = 600;}
                    view.Show();
                    System.Windows.Threading.Dispatcher.Run();
                });
                thr.SetApartmentState(ApartmentState.STA);
                thr.IsBackground = true;
                thr.Start();
            }
            catch (Exception ex)
            {
                LoggerShow("ошибка в ShowError(): ", ex);
            }
        }

        /// <summary>
        /// Обертка для FileLogger с записью в файл
        /// </summary>
        /// <param name="str"></param>
        /// <param name="ex"></param>
        public static void LoggerShow(string str, Exception ex = null)
        {
            // Without an exception the text is logged as information; with one it is logged as an
            // error together with the exception.
            if (ex == null)
                FileLogger.Info(str);
            else
                FileLogger.Error(str, ex);
        }
        /// <summary>
        /// Logs the exception as an error with empty accompanying text.
        /// </summary>
        public static void LoggerShow(Exception ex)
        {
            FileLogger.Error("", ex);
        }

        /// <summary>
        /// Каталог c файлами, используемыми плагином
        /// </summary>
        public static string DLLFolderPath { get; } = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Static property initialisers run in declaration order, so each path here must stay below
        /// the one it combines with; moving one above its base would pass null to Path.Combine and
        /// make the type initialiser throw.
        /// </summary>
        public static string RevitDataFolderPath { get; } = System.IO.Path.Combine(DLLFolderPath, "LanraLix");
        public static string FOPFolderPath { get; } = System.IO.Path.Combine(RevitDataFolderPath, "FOP");
        public static string ConductorsFolderPath { get; } = System.IO.Path.Combine(RevitDataFolderPath, "Conductors");
        public static string ConductorsJSONFilePath { get; } = System.IO.Path.Combine(ConductorsFolderPath, "conductors.json");
        /// <summary>
        /// Like the other paths, this is only a computed location; nothing here checks that the
        /// file exists.
        /// </summary>
        public static string ConductorsRevitFilePath { get; } = System.IO.Path.Combine(ConductorsFolderPath, "Conductors without fittings R25.rvt");
        public static string RevitFamiliesFolderPath { get; } = System.IO.Path.Combine(RevitDataFolderPath, "RevitFamilies");
        public static string RevitFamiliesJSONFilePath { get; } = System.IO.Path.Combine(RevitFamiliesFolderPath, "revitFamilies.json");

        /// <summary>
        /// Only dictionaries that contain the "StyleForAll" key are changed; their six brush
        /// entries are overwritten (or added) under fixed keys, and every other dictionary in the
        /// collection is left untouched. An exception stops the loop and is logged, so dictionaries
        /// after a failing one stay as they were.
        /// </summary>
        public static void SetVeltetecColors(Collection<ResourceDictionary> dictionaries)
        {
            try
            {
                foreach (ResourceDictionary resourceDictionary in dictionaries)
                {
                    if (resourceDictionary.Contains("StyleForAll"))
                    {
                        resourceDictionary["HeaderTextColorBackground"] = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromArgb(255, 219, 237, 255)); // цвет заголовков области информации

                        resourceDictionary["ButtonColorBackground"] = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromArgb(255, 152, 203, 255)); // цвет кнопок (обычный)

                        resourceDictionary["ButtonColorBackgroundSelected"] = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromArgb(255, 72, 153, 236)); // цвет кнопок (наведение)

                        resourceDictionary["ListViewItemBackground"] = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromArgb(255, 240, 248, 255)); // цвет областей информации (текстовых полей, листов)

                        resourceDictionary["ListViewItemBackgroundSelected"] = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromArgb(255, 191, 225, 255)); // цвет кнопок (наведение)

                        resourceDictionary["BorderBtushInToolTip"] = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromArgb(255, 18, 44, 255)); // цвет границ в подсказках
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerShow(ex.ToString());

            }
        }
        /// <summary>
        /// Same keys as SetVeltetecColors with a different palette. Whichever method runs last
        /// decides the colors.
        /// </summary>
        public static void SetTelvitecColors(Collection<ResourceDictionary> dictionaries)
        {
            try
            {
                // Writes the same six keys as the other palette method, with the same
                // "StyleForAll" filter and the same error handling.
                foreach (ResourceDictionary resourceDictionary in dictionaries)
                {
                    if (resourceDictionary.Contains("StyleForAll"))
                    {
                        resourceDictionary["HeaderTextColorBackground"] = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromArgb(255, 255, 249, 245)); // цвет заголовков области информации

                        resourceDictionary["ButtonColorBackground"] = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromArgb(255, 255, 184, 136)); // цвет кнопок (обычный)

                        resourceDictionary["ButtonColorBackgroundSelected"] = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromArgb(255, 220, 135, 76)); // цвет кнопок (наведение)

                        resourceDictionary["ListViewItemBackground"] = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromArgb(255, 255, 240, 230)); // цвет областей информации (текстовых полей, листов)

                        resourceDictionary["ListViewItemBackgroundSelected"] = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromArgb(255, 251, 190, 149)); // цвет кнопок (наведение)

                        resourceDictionary["BorderBtushInToolTip"] = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromArgb(255, 44, 44, 52)); // цвет границ в подсказках
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerShow(ex.ToString());

            }
        }

        public static bool ShitHappens { get; set; } = false;
        /// <summary>
        /// Must stay declared above TabName, because TabName's initialiser reads this value and
        /// static initialisers run in textual order.
        /// </summary>
        public static string VELTETEC { get; set; } = "Veltetec";
        public static string ProductName { get; set; } = "GALDENEX";
        public static string Os { get; set; } = "Os";
        /// <summary>
        /// The tab name is fixed when the class is first used, for example "Veltetec | МЗиЗ".
        /// Changing VELTETEC later does not rename the tab, and this same value is used both to
        /// create panels and to look them up.
        /// </summary>
        public static string TabName { get; set; } = VELTETEC + " | МЗиЗ";
        public static string CurrentVersionText { get; set; } = Assembly.GetExecutingAssembly().GetName().Version.ToString(2);
        public static Version CurrentVersion { get; set; } = Assembly.GetExecutingAssembly().GetName().Version;
        public static PluginUpdate PluginUpdate { get; set; } = new PluginUpdate();
        /// <summary>
        /// Stays false, with NewVersion and DownloadPathNewVersionFile empty, until Check finds a
        /// newer server version that lists a file for the running Revit version.
        /// </summary>
        public static bool IsUpdate { get; set; } = false;
        public static string NewVersion { get; set; } = "";
        public static string DownloadPathNewVersionFile { get; set; } = "";
        /// <summary>
        /// The update server Check posts to: the address below, unless the environment variable
        /// LIGHTNINGPROTECTION_UPDATE_SERVER names another (runs point it at the local one in stubs/UpdateServer).
        /// </summary>
        public static string UpdateServerAddress { get; set; } =
            Environment.GetEnvironmentVariable("LIGHTNINGPROTECTION_UPDATE_SERVER") ?? "https://plugin-server.example/api";

        // Наименования вкладок на листах в спецификации:
        public static string TA_Табличка => "НаЛист_РасчетнаяТаблица";
        /// <summary>
        /// Expression-bodied, so each read returns the same fixed string; these are matched by name
        /// elsewhere, so changing one changes which sheet tab it refers to.
        /// </summary>
        public static string TA_СопротивленияГрунтов => "НаЛист_СопротивленияГрунтов";
        public static string TA_ЛегендаСПараметрами => "НаЛист_ЛегендаСПараметрами";
        public static string TA_КоэффициентыВертикальные => "НаЛист_КоэффициентыВертикальные";
        public static string TA_КоэффициентыГоризонтальные => "НаЛист_КоэффициентыГоризонтальные";
        public static string TA_Чертежик => "НаЛист_Схема";

        public static bool CloseWindows { get; set; } = true;
        public static bool RepeatApply { get; set; } = false;
        public static bool Proceed { get; set; } = false;
        public static int RepeatCount { get; set; } = 20;
        public static double InformViewDuration { get; set; } = 3;



        /// <summary>
        /// Declared async void, so callers cannot await it or see its exceptions; it finishes in
        /// the background while Revit carries on. With no message, the third field of the posted
        /// event is empty; with one, it is the active document title plus the message in brackets,
        /// e.g. title "Project1" and message "calc" give "Project1 (calc)", with "?" standing in
        /// for any missing title.
        /// </summary>
        public static async void Check(UIApplication uiapp, string? message = null)
        {   
            string hostName = "";

            
                hostName = GetHostName();
            

            

            // At most two attempts; a failed attempt (exception, or a body that parses to null) is
            // followed by a 5-second wait, and that wait also runs after the second failure before
            // the method ends.
            for (int i = 0; i < 2; i++)
            {
                
                try
                {
                    using (HttpClient httpClient = new HttpClient())
                    {
                        // Установка таймаута
                        httpClient.Timeout = TimeSpan.FromSeconds(3);
                        

                        // Сериализация объекта в JSON строку
                        string json = "";
                        if (message == null)
                            json = JsonConvert.SerializeObject(new EventMessage(uiapp?.Application?.Username ?? "?" ?? "",
                                                                                uiapp?.Application?.VersionNumber ?? "?" ?? "",
                                                                                ""));
                        else
                            json = JsonConvert.SerializeObject(new EventMessage(uiapp?.Application?.Username ?? "?" ?? "",
                                                                                uiapp?.Application?.VersionNumber ?? "?" ?? "",
                                                                                (uiapp?.ActiveUIDocument?.Document?.Title??"?") + " (" + message + ")"));


                        // Создание контента для POST-запроса
                        HttpContent data = new StringContent(json, Encoding.UTF8, "application/json");

                        // Отправка POST-запроса
                        HttpResponseMessage response = await httpClient.PostAsync(UpdateServerAddress, data);

                        // Обработка ответа
                        string responseBody = await response.Content.ReadAsStringAsync();

                        // A non-JSON body makes DeserializeObject throw, which lands in the outer
                        // catch and leads to a retry; a body of literally "null" gives a null
                        // result, which also leads to a retry.
                        ResponseMessage? rm = JsonConvert.DeserializeObject<ResponseMessage>(responseBody);
                        LoggerShow($"ответ сервера: {rm?.message}, все хорошо: {rm?.ok}");
                        if (rm != null)
                        {
                            // Only a response with ok set is examined for update data, but any
                            // parsed response ends the loop through one of the two breaks, so a
                            // response with ok false is not retried.
                            if (rm.ok)
                            {
                                if (rm.message != null)
                                {
                                    try
                                    {
                                        // The message field carries the update description as a
                                        // JSON string inside the outer JSON, so it is parsed a
                                        // second time; the result replaces the static
                                        // PluginUpdate, including when it comes back null.
                                        PluginUpdate = JsonConvert.DeserializeObject<PluginUpdate?>(rm.message);
                                        if (PluginUpdate != null)
                                        {
                                            Version? version = new Version(PluginUpdate.CurrentVersion);
                                            if (version != null)
                                            {
                                                if (version.CompareTo(CurrentVersion) > 0)
                                                {
                                                    // The running Revit version number, e.g. "2024",
                                                    // selects which release entry applies; releases
                                                    // listed for other Revit versions are ignored.
                                                    string versionNumber = uiapp.Application.VersionNumber;
                                                    if (PluginUpdate.Versions != null && PluginUpdate.Versions.Count > 0)
                                                    {
                                                        foreach (PluginVersion? vers in PluginUpdate.Versions)
                                                        {
                                                            // If several entries match the same Revit version,
                                                            // the loop keeps going and the last match sets the
                                                            // download path.
                                                            if (vers != null && vers.Version != null && vers.Version.Equals(versionNumber))
                                                            {
                                                                IsUpdate = true;
                                                                NewVersion = PluginUpdate.CurrentVersion;                
                                                                // The path is plain concatenation with nothing
                                                                // inserted between the parts, so a base ending in
                                                                // "/files/" and a file name "a.zip" give
                                                                // ".../files/a.zip", while a base without the
                                                                // trailing separator would join the two names
                                                                // directly.
                                                                DownloadPathNewVersionFile = PluginUpdate.UrlPath + vers.FileName;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LoggerShow("PluginUpdate", ex);
                                    }
                                }
                                break;
                            }
                            break;
                        }

                        
                    }
                }
                catch (Exception ex)
                {
                    LoggerShow(ex.Message);
                }

                
                // задержка на 5 секунд для следующей попытки
                await Task.Delay(5000);

            }
        }

        /// <summary>
        /// Searches the live Autodesk.Windows ribbon by tab name, then by the panel's source title,
        /// then by an item id built from the names; it returns null when no tab and panel match.
        /// </summary>
        public Autodesk.Windows.RibbonItem GetButton(string tabName, string panelName, string itemName)
        {
            // Получаем доступ к RibbonControl
            RibbonControl ribbonControl = ComponentManager.Ribbon;

            // Поиск вкладки по имени
            foreach (Autodesk.Windows.RibbonTab ribbonTab in ribbonControl.Tabs)
            {
                if (ribbonTab.Name == tabName)
                {
                    // Поиск панели по имени
                    foreach (Autodesk.Windows.RibbonPanel ribbonPanel in ribbonTab.Panels)
                    {
                        // The first panel whose title matches ends the search, so its FindItem
                        // result is returned even when it is null, and later panels with the same
                        // title are not searched.
                        if (ribbonPanel.Source.Title == panelName)
                        {
                            // Поиск кнопки по имени
                            var button = ribbonPanel.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName + "%" + itemName, true);
                            return button;
                        }
                    }
                }
            }
            return null; // Если кнопка не найдена
        }

        public static Document? CurrentDoc { get; set; }

        public static bool Expired()
        {
            return false;
        }

        /// <summary>
        /// An empty host name asks DNS for the local machine's own entry; any failure (no network,
        /// resolver error) is swallowed and gives an empty string.
        /// </summary>
        internal static string GetHostName()
        {
            try
            {
                return System.Net.Dns.GetHostEntry("").HostName;
            }
            catch
            {
                return "";
            }
        }
    }
}
