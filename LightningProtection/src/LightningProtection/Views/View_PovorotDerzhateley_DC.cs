/*
 * Backs a WPF window with bindable settings for two rotation commands and runs each command
 * through Revit. Every property setter raises PropertyChanged so bound controls refresh. Action
 * and Action2 copy the first or second set of fields into a handler_14_parameter and raise the
 * matching handler registered in the constructor. If AppMain.RepeatApply is set, they can repeat
 * the handler while the shared AppMain.Proceed flag stays true. Each method clears its
 * button-enabled flag before the Revit work and sets it again afterwards, so a button bound to
 * that flag is disabled while its command runs.
 */
using Autodesk.Revit.DB;
using LightningProtection.Handlers;
using LightningProtection.Models;
using LightningProtection.Views;
using RevitAsync;
using RevitAsync.Interfaces;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace LightningProtection.Views
{
    public class View_ПоворотДержателей_DC : INotifyPropertyChanged
    {
        /// <summary>
        /// Angle for the first command, kept as the entered text; it is copied into
        /// handler_14_parameter.AngleDegreesString without being parsed here.
        /// </summary>
        private string _TurnAngleText;
        public string TurnAngleText
        {
            get
            {
                return _TurnAngleText;
            }
            set
            {
                _TurnAngleText = value;
                OnPropertyChanged("TurnAngleText");
            }
        }

        /// <summary>
        /// Copied into NegativeRotation for the first command; false by default.
        /// </summary>
        private bool _CheckTurnRight;
        public bool CheckTurnRight
        {
            get
            {
                return _CheckTurnRight;
            }
            set
            {
                _CheckTurnRight = value;
                OnPropertyChanged("CheckTurnRight");
            }
        }

        /// <summary>
        /// Besides storing its own value, the setter switches the two Vis_Text_* properties so that
        /// exactly one of them is Visible and the other Hidden.
        /// </summary>
        private bool _CheckByOne;
        public bool CheckByOne
        {
            get
            {
                return _CheckByOne;
            }
            set
            {
                _CheckByOne = value;
                OnPropertyChanged("CheckByOne");

                // Hidden rather than Collapsed keeps the hidden text's layout space, so the layout
                // does not shift when the choice changes.
                if (value)
                {
                    Vis_Text_ByDerzatel = Visibility.Visible;
                    Vis_Text_ByConductor = Visibility.Hidden;
                }
                else
                {
                    Vis_Text_ByDerzatel = Visibility.Hidden;
                    Vis_Text_ByConductor = Visibility.Visible;
                }
            }
        }

        private Visibility _Vis_Text_ByDerzatel;
        public Visibility Vis_Text_ByDerzatel
        {
            get
            {
                return _Vis_Text_ByDerzatel;
            }
            set
            {
                _Vis_Text_ByDerzatel = value;
                OnPropertyChanged("Vis_Text_ByDerzatel");
            }
        }

        private Visibility _Vis_Text_ByConductor;
        public Visibility Vis_Text_ByConductor
        {
            get
            {
                return _Vis_Text_ByConductor;
            }
            set
            {
                _Vis_Text_ByConductor = value;
                OnPropertyChanged("Vis_Text_ByConductor");
            }
        }

        private string _TurnAngleText2;
        public string TurnAngleText2
        {
            get
            {
                return _TurnAngleText2;
            }
            set
            {
                _TurnAngleText2 = value;
                OnPropertyChanged("TurnAngleText2");
            }
        }

        private bool _CheckTurnRight2;
        public bool CheckTurnRight2
        {
            get
            {
                return _CheckTurnRight2;
            }
            set
            {
                _CheckTurnRight2 = value;
                OnPropertyChanged("CheckTurnRight2");
            }
        }

        /// <summary>
        /// Unlike CheckByOne, this setter changes no visibility; Action2 also reads this value to
        /// decide whether repeats are allowed.
        /// </summary>
        private bool _CheckByOne2;
        public bool CheckByOne2
        {
            get
            {
                return _CheckByOne2;
            }
            set
            {
                _CheckByOne2 = value;
                OnPropertyChanged("CheckByOne2");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters pass the name explicitly, so the CallerMemberName default is not used; each
        /// string must match its property name or bound controls will not refresh.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this,
                new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Holds the handlers registered in the constructor; RaiseNew is always called on this
        /// instance, while RunAsync is called on the static RevitTask.
        /// </summary>
        IRevitTask ScopedRevitTask { get; }

        /// <summary>
        /// Cleared by Action at its start and set back once the awaited Revit work returns.
        /// </summary>
        private bool _BtnActionEnabled;
        public bool BtnActionEnabled
        {
            get
            {
                return _BtnActionEnabled;
            }
            set
            {
                _BtnActionEnabled = value;
                OnPropertyChanged("BtnActionEnabled");
            }
        }

        private bool _BtnActionEnabled2;
        public bool BtnActionEnabled2
        {
            get
            {
                return _BtnActionEnabled2;
            }
            set
            {
                _BtnActionEnabled2 = value;
                OnPropertyChanged("BtnActionEnabled2");
            }
        }

        /// <summary>
        /// Registers both handler types before either command can raise them, then sets the
        /// defaults: 90 degrees for both angles, no negative rotation, CheckByOne off and
        /// CheckByOne2 on.
        /// </summary>
        public View_ПоворотДержателей_DC()
        {
            ScopedRevitTask = new RevitTask();
            ScopedRevitTask.Register(new handler_14_turn_derzhateli_on_ducts());
            ScopedRevitTask.Register(new handler_14_2_turn_kompensatori());

            TurnAngleText = "90";
            TurnAngleText2 = "90";

            CheckTurnRight = false;
            CheckTurnRight2 = false;
            // Assigning through the property runs its setter, so the window opens with the
            // ByConductor text Visible and the ByDerzatel text Hidden.
            CheckByOne = false;
            CheckByOne2 = true;

            BtnActionEnabled = true;
            BtnActionEnabled2 = true;
        }

        public async void Action()
        {
            // Disabling first keeps the button off until the awaited Revit work below has
            // finished.
            try { BtnActionEnabled = false; } catch { }

            await RevitTask.RunAsync(async uiapp => {
                try
                {
                    // The parameter is built once from the current field values, and the same
                    // object is passed on every repeat, so edits made while the loop runs are not
                    // picked up.
                    handler_14_parameter parameter = new handler_14_parameter();
                    parameter.AngleDegreesString = TurnAngleText;
                    parameter.NegativeRotation = CheckTurnRight;
                    parameter.ByOne = CheckByOne;

                    int i = 0;
                    // Proceed is reset to true at the start of each run so that an ESC from an
                    // earlier run does not block this one; it is a static member read by both
                    // commands.
                    AppMain.Proceed = true;
                    if (AppMain.RepeatApply is true)
                    {
                        // Runs at most RepeatCount times and stops early once a result contains
                        // "esc". For example, with RepeatCount 3 and "esc" in the second result,
                        // the handler is raised twice. A RepeatCount of zero or less raises
                        // nothing.
                        while (AppMain.Proceed is true && i < AppMain.RepeatCount)
                        {
                            string handlerResult = await ScopedRevitTask.RaiseNew<handler_14_turn_derzhateli_on_ducts, handler_14_parameter, string>(parameter);

                            if (!string.IsNullOrEmpty(handlerResult))
                            {
                                // Contains is case-sensitive, so only a lowercase "esc" ends the
                                // loop.
                                if (handlerResult.Contains("esc"))
                                {
                                    AppMain.LoggerShow("ESC");
                                    AppMain.Proceed = false;
                                }
                            }

                            i += 1;
                        }
                    }
                    else
                    {
                        // Without RepeatApply the handler runs once and its result is not
                        // inspected.
                        string handlerResult = await ScopedRevitTask.RaiseNew<handler_14_turn_derzhateli_on_ducts, handler_14_parameter, string>(parameter);
                    }
                }

                catch (Exception exc)
                {
                    // Exceptions from the handler are logged here, so control still reaches the
                    // line after RunAsync that re-enables the button.
                    AppMain.LoggerShow(exc.ToString());
                }
            });

            try { BtnActionEnabled = true; } catch { }
        }

        public async void Action2()
        {
            try { BtnActionEnabled2 = false; } catch { }

            await RevitTask.RunAsync(async uiapp => {
                try
                {
                    handler_14_parameter parameter = new handler_14_parameter();
                    parameter.AngleDegreesString = TurnAngleText2;
                    parameter.NegativeRotation = CheckTurnRight2;
                    parameter.ByOne = CheckByOne2;

                    int i = 0;
                    AppMain.Proceed = true;
                    if (AppMain.RepeatApply is true)
                    {
                        // Repeating applies only when CheckByOne2 is on; otherwise the handler
                        // runs once even when RepeatApply is set.
                        if (CheckByOne2)
                        {
                            while (AppMain.Proceed is true && i < AppMain.RepeatCount)
                            {
                                string handlerResult = await ScopedRevitTask.RaiseNew<handler_14_2_turn_kompensatori, handler_14_parameter, string>(parameter);

                                if (!string.IsNullOrEmpty(handlerResult))
                                {
                                    if (handlerResult.Contains("esc"))
                                    {
                                        AppMain.LoggerShow("ESC");
                                        AppMain.Proceed = false;
                                    }
                                }

                                i += 1;
                            }
                        }
                        else
                        {
                            string handlerResult = await ScopedRevitTask.RaiseNew<handler_14_2_turn_kompensatori, handler_14_parameter, string>(parameter);
                            i += 1;
                        }
                    }
                    else
                    {
                        string handlerResult = await ScopedRevitTask.RaiseNew<handler_14_2_turn_kompensatori, handler_14_parameter, string>(parameter);
                    }
                }

                catch (Exception exc)
                {
                    AppMain.LoggerShow(exc.ToString());
                }
            });

            try { BtnActionEnabled2 = true; } catch { }
        }
    }
}
