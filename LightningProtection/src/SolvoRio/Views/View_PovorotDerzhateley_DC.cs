/*
 * Backs a WPF window with two independent actions, each sending an angle text, a direction flag
 * and a one-by-one flag to its own Revit handler. Each action disables its button and copies its
 * bound fields into a new handler_14_parameter. It then raises its registered handler on the
 * shared ScopedRevitTask inside RevitTask.RunAsync and enables the button again at the end. Both
 * actions reset AppMain.Proceed and read AppMain.RepeatApply and AppMain.RepeatCount, so one click
 * may run the handler several times. Every setter raises PropertyChanged with its own name, and
 * setting CheckByOne also switches the two text visibilities.
 */
using SolvoRio.Handlers;
using RevitAsync;
using RevitAsync.Interfaces;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace SolvoRio.Views
{
    public class View_ПоворотДержателей_DC : INotifyPropertyChanged
    {
        private string _TurnAngleText;
        private bool _CheckTurnRight;
        private bool _CheckByOne;
        /// <summary>
        /// Both visibility fields start as Visible, the enum's default value, until the constructor
        /// assigns CheckByOne.
        /// </summary>
        private Visibility _Vis_Text_ByDerzatel;
        private Visibility _Vis_Text_ByConductor;
        private string _TurnAngleText2;
        private bool _CheckTurnRight2;
        private bool _CheckByOne2;


        public string TurnAngleText
        {
            get => _TurnAngleText;
            set
            {
                _TurnAngleText = value;
                OnPropertyChanged();
            }
        }

        public bool CheckTurnRight
        {
            get => _CheckTurnRight;
            set
            {
                _CheckTurnRight = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Keeps exactly one of the two texts visible: true shows Vis_Text_ByDerzatel and hides
        /// Vis_Text_ByConductor, false does the reverse. Both visibilities are reassigned and
        /// notified on every set, even when the value has not changed.
        /// </summary>
        public bool CheckByOne
        {
            get => _CheckByOne;
            set
            {
                _CheckByOne = value;
                OnPropertyChanged();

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

        public Visibility Vis_Text_ByDerzatel
        {
            get => _Vis_Text_ByDerzatel;
            set
            {
                _Vis_Text_ByDerzatel = value;
                OnPropertyChanged();
            }
        }

        public Visibility Vis_Text_ByConductor
        {
            get => _Vis_Text_ByConductor;
            set
            {
                _Vis_Text_ByConductor = value;
                OnPropertyChanged();
            }
        }


        //Вторая кнопка
        public string TurnAngleText2
        {
            get => _TurnAngleText2;
            set
            {
                _TurnAngleText2 = value;
                OnPropertyChanged();
            }
        }

        public bool CheckTurnRight2
        {
            get => _CheckTurnRight2;
            set
            {
                _CheckTurnRight2 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike CheckByOne, this setter changes no visibility; in Action2 its value also decides
        /// whether repeat mode loops at all.
        /// </summary>
        public bool CheckByOne2
        {
            get => _CheckByOne2;
            set
            {
                _CheckByOne2 = value;
                OnPropertyChanged();               
            }
        }


        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        // Этот метод вызывается при каждом изменении свойства
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion


        #region RevitTask
        /// <summary>
        /// Created once per view model. Both handlers are registered on it in the constructor and
        /// stay registered for its lifetime.
        /// </summary>
        private IRevitTask ScopedRevitTask { get; }
        #endregion


        #region BtnActionEnabled

        private bool _BtnActionEnabled;
        public bool BtnActionEnabled
        {
            get => _BtnActionEnabled;
            set
            {
                _BtnActionEnabled = value;
                OnPropertyChanged();
            }
        }

        private bool _BtnActionEnabled2;
        public bool BtnActionEnabled2
        {
            get => _BtnActionEnabled2;
            set
            {
                _BtnActionEnabled2 = value;
                OnPropertyChanged();
            }
        }
        #endregion


        public View_ПоворотДержателей_DC()
        {
            ScopedRevitTask = new RevitTask();
            // The two handlers share parameter and result types, so only the first type argument
            // given to RaiseNew tells them apart.
            ScopedRevitTask.Register<handler_14_parameter, string>(new handler_14_turn_derzhateli_on_ducts());
            ScopedRevitTask.Register<handler_14_parameter, string>(new handler_14_2_turn_kompensatori());

            TurnAngleText = "90";
            TurnAngleText2 = "90";
            CheckTurnRight = false;
            CheckTurnRight2 = false;
            // False here makes Vis_Text_ByConductor Visible and Vis_Text_ByDerzatel Hidden. The
            // two panels start in different modes, because CheckByOne2 starts true.
            CheckByOne = false;
            CheckByOne2 = true;
            BtnActionEnabled = true;
            BtnActionEnabled2 = true;
        }

        public async void Action()
        {
            // Disabled before the await so the button cannot start a second run while this one is
            // still in progress.
            BtnActionEnabled = false;

            await RevitTask.RunAsync(async uiapp =>
            {
                try
                {
                    // The values are copied once, before any repetition, so edits made in the
                    // window during a repeated run do not reach the later passes.
                    var parameter = new handler_14_parameter()
                    {
                        AngleDegreesString = TurnAngleText,
                        NegativeRotation = CheckTurnRight,
                        ByOne = CheckByOne
                    };


                    // Reset on every click; the loop re-reads it before each pass and stops as
                    // soon as it is false.
                    AppMain.Proceed = true;

                    if (AppMain.RepeatApply)
                    {
                        // With RepeatCount 3 and Proceed staying true, the handler is raised three
                        // times, and each call is awaited before the next one starts.
                        for (int i = 0; AppMain.Proceed && i < AppMain.RepeatCount; i++)
                            await ScopedRevitTask.RaiseNew<handler_14_turn_derzhateli_on_ducts, handler_14_parameter, string>(parameter);
                    }
                    else
                    {
                        await ScopedRevitTask.RaiseNew<handler_14_turn_derzhateli_on_ducts, handler_14_parameter, string>(parameter);
                    }
                }
                catch (Exception exc)
                {
                    // Handler errors are logged here instead of escaping the lambda, so the await
                    // completes and the button is enabled again below.
                    AppMain.LoggerShow(exc.ToString());
                }
            });

            BtnActionEnabled = true;
        }

        public async void Action2()
        {
            BtnActionEnabled2 = false;

            await RevitTask.RunAsync(async uiapp =>
            {
                try
                {
                    var parameter = new handler_14_parameter()
                    {
                        AngleDegreesString = TurnAngleText2,
                        NegativeRotation = CheckTurnRight2,
                        ByOne = CheckByOne2
                    };


                    AppMain.Proceed = true;

                    if (AppMain.RepeatApply)
                    {
                        // In repeat mode only the one-by-one choice loops; with CheckByOne2 false
                        // the handler runs a single time even when RepeatApply is on.
                        if (CheckByOne2)
                        {
                            for (int i = 0; AppMain.Proceed && i < AppMain.RepeatCount; i++)
                                await ScopedRevitTask.RaiseNew<handler_14_2_turn_kompensatori, handler_14_parameter, string>(parameter);
                        }
                        else
                        {
                            await ScopedRevitTask.RaiseNew<handler_14_2_turn_kompensatori, handler_14_parameter, string>(parameter);
                        }
                    }
                    else
                    {
                        await ScopedRevitTask.RaiseNew<handler_14_2_turn_kompensatori, handler_14_parameter, string>(parameter);
                    }
                }
                catch (Exception exc)
                {
                    AppMain.LoggerShow(exc.ToString());
                }
            });

            BtnActionEnabled2 = true;
        }
    }
}
