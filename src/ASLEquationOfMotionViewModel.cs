/*
 * Receives signal batches over a pipe connection on background threads and turns them into chart
 * data. Filtered batches enter UpdateData, which scales volume by compliance and flow by
 * resistance. It then queues their writes on the UI dispatcher into ContinousEquationValues, a
 * fixed-size ring whose next write slot is eom_current_index. Each breath-by-breath event copies
 * the ring span since the previous event into LastBreathEquationValues, unless the last-breath
 * view is showing. LastBreathCommand toggles which collection EquationValues exposes, and
 * lastBreathMutex keeps that copy from interleaving with queued ring writes.
 */
using System;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Charts;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Linq;
using System.Diagnostics;
using System.ComponentModel;
using System.Security.Cryptography;
using PipeConnector;

namespace Plugin_ASLEquationOfMotion
{
    public partial class ASLEquationOfMotionViewModel : INotifyPropertyChanged
    {
        private bool _freezeMonitor;
        private bool _onecompmodel = true;
        private bool lastBreathState;
        /// <summary>
        /// Held for the whole of UpdateData, so overlapping filtered batches are handled one at a
        /// time. It is released once the ring writes are queued, before they actually run.
        /// </summary>
        private Mutex wave_mutex = new Mutex();
        /// <summary>
        /// Held while UpdateLastBreath reads the ring, and while a queued write of
        /// UpdateEquationValues runs.
        /// </summary>
        private Mutex lastBreathMutex = new Mutex();
        /// <summary>
        /// After each queued write this points just past the last written sample, wrapping to the
        /// front when a batch reaches the ring's end; it is advanced only inside the dispatched
        /// write.
        /// </summary>
        int eom_current_index;
        PipeClient datapipe;
        ClientDataHandler.MainHandler main_handler;
        ClientDataHandler.FilteredHandler filtered_handler;
        ClientDataHandler.BreathByBreathHandler breathbybreath_handler;
        ClientDataHandler.ParameterHandler paremeter_handler;
        ClientDataHandler.LaerdalHandler laerdalHandler;
        /// <summary>
        /// Entry k always has Time k / DisplayRate, because appended entries are built that way and
        /// removals only trim the end, so overwriting entries in place keeps their times valid.
        /// </summary>
        private ObservableCollection<EOMWaveData> LastBreathEquationValues;
        /// <summary>
        /// Filled with zero samples in the constructor; afterwards only value fields change, never
        /// its length or its Time values.
        /// </summary>
        private ObservableCollection<EOMWaveData> ContinousEquationValues;

        //property (notify property changed when changed)
        public event ValuesUpdatedEventHandler ValuesUpdatedEvent;
        public delegate void ValuesUpdatedEventHandler(object sender, EventArgs e);
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Ring index where the current breath began, recorded at each breath-by-breath event;
        /// starts at 0.
        /// </summary>
        private int newBreathID;

        private void OnValuesUpdated(EventArgs e)
        {
            if (ValuesUpdatedEvent != null)
            {
                ValuesUpdatedEvent(null, e);
            }
        }
        private void OnPropertyChanged(string Property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(Property));
            }
        }
        public ICommand SelectorCommand { get; internal set; }
        public ICommand LastBreathCommand { get; internal set; }
        public BBBData BreathByBreathValues { get; set; }
        public ObservableCollection<EOMWaveData> EquationValues { get; set; }
        public CursorData EOMCursor { get; set; }

        public bool FreezeMonitor
        {
            get { return _freezeMonitor; }
            set
            {
                _freezeMonitor = value;
                this.OnPropertyChanged("FreezeMonitor");
            }
        }
        public bool OneCompModel
        {
            get { return _onecompmodel; }
            set
            {
                _onecompmodel = value;
                this.OnPropertyChanged("OneCompModel");
            }
        }
        public bool LastBreathState { get => lastBreathState; set { lastBreathState = value; this.OnPropertyChanged("LastBreathState"); } }

        //Constructor
        public ASLEquationOfMotionViewModel(Boolean LaerdalEnvironment = false)
        {
            this.CreateLastBreathCommand();
            if (LaerdalEnvironment)
            {
                laerdalHandler = new ClientDataHandler.LaerdalHandler();
            }
            // Settings must be read before DisplayRate and WindowLenght size the ring. For
            // example, a DisplayRate of 50 and a WindowLenght of 10 give 500 samples with times 0
            // to 9.98.
            Settings.Read();
            BreathByBreathValues = new BBBData();
            EOMCursor = new CursorData();
            int windowInSamples = Settings.DisplayRate * Settings.WindowLenght;
            ContinousEquationValues = new ObservableCollection<EOMWaveData>();
            for (int i = 0; i < windowInSamples; i++)
            {
                ContinousEquationValues.Add(new EOMWaveData((double)i / Settings.DisplayRate, 0, 0, 0, 0));
            }
            LastBreathEquationValues = new ObservableCollection<EOMWaveData>();
            EquationValues = ContinousEquationValues;
            FreezeMonitor = false;

            //Start pipeconnection
            datapipe = new PipeClient();
            // The pipe is started off the constructor's thread, so the view model already exists,
            // with a zeroed ring, before any connection succeeds or fails.
            Thread data_pipe_thread = new Thread(DataPipeThread);
            data_pipe_thread.Start();

        }

        private void CreateLastBreathCommand()
        {
            LastBreathCommand = new RelayCommand(LastBreathChange);
        }

        /// <summary>
        /// Switches between the live ring and the copy of the last breath.
        /// </summary>
        private void LastBreathChange()
        {
            // While LastBreathState is true, UpdateBBBData stops refreshing the copy and ring
            // writes stop moving EOMCursor, so the breath on display stays still.
            LastBreathState = !LastBreathState;
            EquationValues = LastBreathState ? LastBreathEquationValues : ContinousEquationValues;
            NotifyEquationValuesChanged();
        }

        /// <summary>
        /// Builds the data chain in order: pipe, read thread, main handler, optional environment
        /// handler, filtered wave subscription, breath-by-breath subscription, and finally the
        /// lung-model parameters. If the pipe fails to start, no handler is created, so no data
        /// events reach this view model.
        /// </summary>
        private void DataPipeThread()
        {
            // A failure here is written to the debug output, and the view model stays without data.
            if (!datapipe.Start("ALSEquationOfMotion"))
            {
                Debug.WriteLine("Could not start the PipeClient for the ASL 5000 connection");
                return;
            }
            Thread read_thread = new Thread(datapipe.ReadData);
            read_thread.Start();

            //Create MainHandler
            main_handler = new ClientDataHandler.MainHandler(datapipe);
            //Assign specific handler if not null
            if(laerdalHandler != null)
            {
                // The specific handler is attached to the main handler before the filtered and
                // breath handlers are built on top of it.
                main_handler.AssignSpecificHandler(laerdalHandler);
                laerdalHandler.InvokeConnection();
            }
            //Create filtered handler (Sample rate reduction)
            filtered_handler = new ClientDataHandler.FilteredHandler(main_handler);

            //Register to filtered Data
            filtered_handler.NewDataEvent += new NumericEventHandler(UpdateData);

            //Subscribe for data to create map
            filtered_handler.Subscribe(new string[] { "AirwayPressure",
                                                        "Chamber1Pressure", 
                                                        "Chamber2Pressure",
                                                        "TotalVolume",
                                                        "Chamber1Volume",
                                                        "Chamber2Volume",
                                                        "TotalFlow",
                                                        "MusclePressure",
            });

            //Create breath by breath handler
            breathbybreath_handler = new ClientDataHandler.BreathByBreathHandler(main_handler);
            breathbybreath_handler.NewDataEvent += new NumericEventHandler(UpdateBBBData);
            breathbybreath_handler.Subscribe(new string[]
            {
                        "BreathNumber",
            });

            //ClientHandler is notified when new data arrives on the subscribed blocks
            paremeter_handler = new ClientDataHandler.ParameterHandler(main_handler);
            // Subscribed after the wave data, so filtered batches can arrive while
            // paremeter_handler is still null; UpdateData drops those batches.
            paremeter_handler.Subscribe(
                "(lung_model)", new string[] { "r_trachea_in",
                                                "c_left_s0_a1",
                                                "one_compartment" }, true);

        }

        /// <summary>
        /// Runs on the handler's thread. Each return path releases wave_mutex. Empty batches,
        /// batches arriving before the parameter handler exists, after shutdown
        /// (Application.Current null) and while frozen are ignored.
        /// </summary>
        private void UpdateData(object sender, NumericEventArgs e)
        {
            //Wait for the other event to be done
            wave_mutex.WaitOne();

            if (e.NewValues == 0 || paremeter_handler == null || Application.Current == null || FreezeMonitor == true)
            {
                //Do nothing, if there is not new data or if thread is null (when application is closed)
                wave_mutex.ReleaseMutex();
                return;
            }
            // The ring writes are only queued here, so releasing wave_mutex below does not wait
            // for them to run.
            UpdateEquationValues(e);
            OnValuesUpdated(EventArgs.Empty);
            //Release mutex
            wave_mutex.ReleaseMutex();
        }

        /// <summary>
        /// Reads resistance and compliance from the parameter handler on the calling thread. It
        /// then captures them with the sample arrays in a closure that the UI dispatcher runs
        /// later, so consecutive batches are written in order on the UI thread.
        /// </summary>
        private void UpdateEquationValues(NumericEventArgs e)
        {
            double[] volume_update = e.Data["TotalVolume"];
            double[] flow_update = e.Data["TotalFlow"];
            double[] musclepressure_update = e.Data["MusclePressure"];
            double[] airwaypressure_update = e.Data["AirwayPressure"];
            // Parameter strings are parsed with the invariant culture, so a decimal point is
            // expected whatever the machine's locale.
            double resistance = Convert.ToDouble(paremeter_handler.Modules["(lung_model)"].Variables["r_trachea_in"].Value, System.Globalization.CultureInfo.InvariantCulture);
            // For example, a c_left_s0_a1 value of 40 gives a compliance of 50, so a raw volume of
            // 500 is stored as 10; a resistance of 6 turns a raw flow of 30 into 3.
            double compliance = 2000 / Convert.ToDouble(paremeter_handler.Modules["(lung_model)"].Variables["c_left_s0_a1"].Value, System.Globalization.CultureInfo.InvariantCulture);
            Application.Current.Dispatcher.BeginInvoke(
                new Action(
                    delegate ()
                    {
                        // Waits until any running last-breath copy has finished, and holds the
                        // lock while the write runs.
                        lastBreathMutex.WaitOne();
                        // Wrap case, taken when the batch reaches or passes the ring's end. With
                        // 1000 slots, index 990 and 25 new values, samples 0 to 9 fill slots 990
                        // to 999, the index becomes 15, and samples 10 to 24 fill slots 0 to 14. A
                        // batch ending exactly at slot 999 also lands here and leaves the index at
                        // 0.
                        if (eom_current_index + e.NewValues >= ContinousEquationValues.Count)
                        {
                            //Update last piece
                            int data_index = 0;
                            for (int i = eom_current_index; i < ContinousEquationValues.Count; i++)
                            {
                                ContinousEquationValues[i].Volume = volume_update[data_index] / compliance;
                                // Muscle pressure is stored as its absolute value, so negative
                                // input is plotted as positive.
                                ContinousEquationValues[i].MusclePressure = Math.Abs(musclepressure_update[data_index]);
                                ContinousEquationValues[i].AirwayPressure = airwaypressure_update[data_index];
                                ContinousEquationValues[i].Flow = flow_update[data_index] * (resistance / 60);
                                // The cursor follows the newest written sample only while the live
                                // ring is shown.
                                if (!LastBreathState)
                                {
                                    EOMCursor.XValue = ContinousEquationValues[i].Time;
                                    EOMCursor.YValue = ContinousEquationValues[i].Volume;
                                }
                                data_index++;
                            }
                            //Update new piece
                            eom_current_index = (eom_current_index + e.NewValues) - ContinousEquationValues.Count;
                            for (int i = 0; i < eom_current_index; i++)
                            {
                                ContinousEquationValues[i].Volume = volume_update[data_index] / compliance;
                                ContinousEquationValues[i].MusclePressure = Math.Abs(musclepressure_update[data_index]);
                                ContinousEquationValues[i].AirwayPressure = airwaypressure_update[data_index];
                                ContinousEquationValues[i].Flow = flow_update[data_index] * (resistance / 60);
                                if (!LastBreathState)
                                {
                                    EOMCursor.XValue = ContinousEquationValues[i].Time;
                                    EOMCursor.YValue = ContinousEquationValues[i].Volume;
                                }
                                data_index++;
                            }
                        }
                        else
                        {
                            //Update in one block
                            for (int i = eom_current_index; i < eom_current_index + e.NewValues; i++)
                            {
                                ContinousEquationValues[i].Volume = volume_update[i - eom_current_index] / compliance;
                                ContinousEquationValues[i].MusclePressure = Math.Abs(musclepressure_update[i - eom_current_index]);
                                ContinousEquationValues[i].AirwayPressure = airwaypressure_update[i - eom_current_index];
                                ContinousEquationValues[i].Flow = flow_update[i - eom_current_index] * (resistance / 60);
                                if (!LastBreathState)
                                {
                                    EOMCursor.XValue = ContinousEquationValues[i].Time;
                                    EOMCursor.YValue = ContinousEquationValues[i].Volume;
                                }
                            }
                            eom_current_index = eom_current_index + e.NewValues;
                        }
                        // Released on the same UI thread that took it, after every slot of the
                        // batch is written, so UpdateLastBreath never reads half a batch.
                        lastBreathMutex.ReleaseMutex();
                    }
                )
            );
            
        }

        /// <summary>
        /// Each event closes the breath that began at newBreathID: the span from there to the
        /// current ring index is copied. Then newBreathID moves to the current index, so the next
        /// event copies the following breath. The copy is skipped while the last-breath view is
        /// shown or while the breath number is 0 or below, but newBreathID still advances.
        /// </summary>
        private void UpdateBBBData(object sender, NumericEventArgs e)
        {
            // Reports the breath number from before this event, since it is logged before the new
            // value is stored.
            this.main_handler.MainLogger.Log("EOM Module", $"Received BBB data. LastBreathState = {LastBreathState}, # = {BreathByBreathValues.BreathNumber}");
            // Only the first BreathNumber value in the batch is used, rounded to two decimals.
            BreathByBreathValues.BreathNumber = Math.Round(e.Data["BreathNumber"][0], 2);
            if (LastBreathState == false && BreathByBreathValues.BreathNumber > 0)
            {
                UpdateLastBreath();
            }
            newBreathID = eom_current_index;
        }

        /// <summary>
        /// Rebuilds LastBreathEquationValues from the ring span starting at newBreathID and ending
        /// before eom_current_index, wrapping past the ring's end when the index is below the
        /// start. The list may be shorter than the breath without wrap, shorter with wrap, or long
        /// enough (normalCopy), in which case values are overwritten in place and surplus entries
        /// removed. The whole rebuild holds lastBreathMutex, so queued ring writes wait for it.
        /// </summary>
        private void UpdateLastBreath()
        {
            lastBreathMutex.WaitOne();
            if (newBreathID < 0)
            {
                // The mutex must be released on this early return too, or the queued ring writes
                // would block forever.
                lastBreathMutex.ReleaseMutex();
                return;
            }
            Boolean normalCopy = true;
            //Move start to the start of inspiratory muscle pressure
            if (ContinousEquationValues[newBreathID].MusclePressure != 0 && newBreathID > 0 && ContinousEquationValues[newBreathID-1].MusclePressure == 0)
            {
                newBreathID = newBreathID - 1;
            }
            // No wrap and more breath samples than list entries: existing entries are overwritten
            // from the ring, then the rest are appended. The first breath after start-up comes
            // here with an empty list, so start 0 and index 300 append 300 entries with times 0 to
            // 299 / DisplayRate.
            if (eom_current_index > newBreathID && eom_current_index - newBreathID > LastBreathEquationValues.Count)
            {
                //Less samples in last breath queue than in continousEquationValues
                Debug.WriteLine("Number of samles is lower in LastBreathValues!");
                normalCopy = false;
                for (int i = 0; i < LastBreathEquationValues.Count; i++)
                {
                    LastBreathEquationValues[i].MusclePressure = ContinousEquationValues[i + newBreathID].MusclePressure;
                    LastBreathEquationValues[i].AirwayPressure = ContinousEquationValues[i + newBreathID].AirwayPressure;
                    LastBreathEquationValues[i].Volume = ContinousEquationValues[i + newBreathID].Volume;
                    LastBreathEquationValues[i].Flow = ContinousEquationValues[i + newBreathID].Flow;
                }
                for (int i = newBreathID + LastBreathEquationValues.Count; i < eom_current_index; i++)
                {
                    LastBreathEquationValues.Add(new EOMWaveData(
                        (double)(i - newBreathID) / Settings.DisplayRate,
                        ContinousEquationValues[i].MusclePressure,
                        ContinousEquationValues[i].AirwayPressure,
                        ContinousEquationValues[i].Volume,
                        ContinousEquationValues[i].Flow
                    ));
                }
            } else if (eom_current_index < newBreathID && ContinousEquationValues.Count - newBreathID + eom_current_index > LastBreathEquationValues.Count)
            {
                // Wrap with more breath samples than list entries. The in-place pass reads from
                // newBreathID to the ring's end, then from slot 0 via continousValuesIndex. The
                // append pass continues at ring position newBreathID plus the list count,
                // subtracting the ring length once past the end.
                normalCopy = false;
                int continousValuesIndex = 0;
                //Less samples in last breath queue than in continousEquationValues with looping behaviour
                Debug.WriteLine("Number of samples is lower in lastbreath values!");
                for (int i = 0; i < LastBreathEquationValues.Count; i++)
                {
                    //Copy until last piece arrived (with new-eom_current_index)
                    if (continousValuesIndex == 0 && i + newBreathID < ContinousEquationValues.Count)
                    {
                        LastBreathEquationValues[i].MusclePressure = ContinousEquationValues[i + newBreathID].MusclePressure;
                        LastBreathEquationValues[i].AirwayPressure = ContinousEquationValues[i + newBreathID].AirwayPressure;
                        LastBreathEquationValues[i].Volume = ContinousEquationValues[i + newBreathID].Volume;
                        LastBreathEquationValues[i].Flow = ContinousEquationValues[i + newBreathID].Flow;
                    } else {
                        LastBreathEquationValues[i].MusclePressure = ContinousEquationValues[continousValuesIndex].MusclePressure;
                        LastBreathEquationValues[i].AirwayPressure = ContinousEquationValues[continousValuesIndex].AirwayPressure;
                        LastBreathEquationValues[i].Volume = ContinousEquationValues[continousValuesIndex].Volume;
                        LastBreathEquationValues[i].Flow = ContinousEquationValues[continousValuesIndex].Flow;
                        continousValuesIndex++;
                    }
                }
                //Add new Values to the end of the breath 
                int breathLength = ContinousEquationValues.Count-newBreathID+eom_current_index;
                // The breath length counts the slots to the ring's end plus those from slot 0 to
                // the index; 1000 slots, start 950 and index 30 give 80 samples.
                for (int i = newBreathID + LastBreathEquationValues.Count; i < newBreathID + breathLength; i++)
                {
                    if (i < ContinousEquationValues.Count)
                    {
                        LastBreathEquationValues.Add(new EOMWaveData(
                        (double)(i - newBreathID) / Settings.DisplayRate,
                        ContinousEquationValues[i].MusclePressure,
                        ContinousEquationValues[i].AirwayPressure,
                        ContinousEquationValues[i].Volume,
                        ContinousEquationValues[i].Flow
                        ));
                    } else
                    {
                        LastBreathEquationValues.Add(new EOMWaveData(
                        (double)(i - newBreathID) / Settings.DisplayRate,
                        ContinousEquationValues[i - ContinousEquationValues.Count].MusclePressure,
                        ContinousEquationValues[i - ContinousEquationValues.Count].AirwayPressure,
                        ContinousEquationValues[i - ContinousEquationValues.Count].Volume,
                        ContinousEquationValues[i - ContinousEquationValues.Count].Flow
                        ));
                    } 
                }
            }
            // The list already has at least as many entries as the breath, so values are
            // overwritten in place, keeping each entry's Time, and surplus entries are trimmed.
            if (normalCopy)
            {
                // Wrapped span: with 1000 slots, start 950 and index 30, slots 950 to 999 fill
                // entries 0 to 49, slots 0 to 29 fill entries 50 to 79, and entries from 80 onward
                // are removed.
                if (eom_current_index < newBreathID)
                {
                    //Copy until last piece arrived (with newBreathID-eom_current_index)
                    int data_index = 0;
                    for (int i = 0; i < ContinousEquationValues.Count-newBreathID; i++)
                    {
                        LastBreathEquationValues[i].Volume = ContinousEquationValues[i + newBreathID].Volume;
                        LastBreathEquationValues[i].MusclePressure = ContinousEquationValues[i + newBreathID].MusclePressure;
                        LastBreathEquationValues[i].AirwayPressure = ContinousEquationValues[i + newBreathID].AirwayPressure;
                        LastBreathEquationValues[i].Flow = ContinousEquationValues[i + newBreathID].Flow;
                        data_index++;
                    }
                    //Add last piece
                    for (int i = 0; i < eom_current_index; i++)
                    {
                        LastBreathEquationValues[i + data_index].Volume = ContinousEquationValues[i].Volume;
                        LastBreathEquationValues[i + data_index].MusclePressure = ContinousEquationValues[i].MusclePressure;
                        LastBreathEquationValues[i + data_index].AirwayPressure = ContinousEquationValues[i].AirwayPressure;
                        LastBreathEquationValues[i + data_index].Flow = ContinousEquationValues[i].Flow;
                    }
                    //Remove extra pieces from the end 
                    for (int i = (ContinousEquationValues.Count - newBreathID) + eom_current_index; i < LastBreathEquationValues.Count;)
                    {
                        // The loop has no increment; it removes the last entry until the count
                        // falls to the breath length.
                        LastBreathEquationValues.RemoveAt(LastBreathEquationValues.Count - 1);
                    }
                }
                else
                {
                    // Unwrapped span of eom_current_index minus newBreathID samples. When the two
                    // indices are equal, this copies nothing and the trim empties the list.
                    for (int i = 0; i < eom_current_index - newBreathID; i++)
                    {
                        LastBreathEquationValues[i].MusclePressure = ContinousEquationValues[i + newBreathID].MusclePressure;
                        LastBreathEquationValues[i].AirwayPressure = ContinousEquationValues[i + newBreathID].AirwayPressure;
                        LastBreathEquationValues[i].Volume = ContinousEquationValues[i + newBreathID].Volume;
                        LastBreathEquationValues[i].Flow = ContinousEquationValues[i + newBreathID].Flow;
                    }
                    //Remove extra pieces from the end 
                    for (int i = eom_current_index - newBreathID; i < LastBreathEquationValues.Count;)
                    {
                        LastBreathEquationValues.RemoveAt(LastBreathEquationValues.Count - 1);
                    }
                }
            }
            lastBreathMutex.ReleaseMutex();
        }

        /// <summary>
        /// Attached by the view to Dispatcher.ShutdownStarted, so the pipe closes when the
        /// application shuts down.
        /// </summary>
        public void EndViewModel(object sender, EventArgs e)
        {
            datapipe.Close();
        }

        /// <summary>
        /// The view reacts to this by rebinding its series and rescaling its time axes.
        /// </summary>
        private void NotifyEquationValuesChanged()
        {
            OnPropertyChanged("EquationValues");
        }
    }
}
