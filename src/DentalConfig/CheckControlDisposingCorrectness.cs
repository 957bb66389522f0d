/*
 * Tracks tool windows through weak references and reports, on a timer, the parts that stay alive
 * after the window is unregistered. RegisterControl records weak references to the window, its
 * control, its content and the content's processor under a generated description.
 * UnregisterControl moves that list into a second dictionary keyed by the time of removal. Once an
 * entry is older than the configured number of seconds, the timer forces garbage collection,
 * reports each object still alive, and drops the entry. Nothing is recorded or checked unless the
 * AllowCheckControlDisposingCorrectness setting is on and IsActive is true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using DentalGUIHelper;

namespace DentalConfig
{
    /// <summary>
    /// This class should check if control is disposed
    /// 
    /// Uses cases:
    /// - Call <see cref="RegisterControl"/> method when control creating
    /// - Call <see cref="UnregisterControl"/> method when control disposed (with references counter)
    /// - Call <see cref="UpdateWizardContent"/> method when dynamic control switching is happened inside control (without references counter)
    /// 
    /// - To have detailed information and for better analyze set <see cref="IsActive"/> property to true.
    /// 
    /// TextWriter can be redirected to debug window of external tool
    /// </summary>
    public static class CheckControlDisposingCorrectness
    {
        private static readonly DispatcherTimer _timer;
        /// <summary>
        /// Live registrations by description. Item 0 of each list is always the tool window itself,
        /// and UnregisterControl and UpdateWizardContent compare against it.
        /// </summary>
        private static Dictionary<String, List<WeakReference>> _registredReferences;
        /// <summary>
        /// Unregistered lists keyed by DateTime.Now at the moment of unregistration. The timer
        /// removes each entry after checking it.
        /// </summary>
        private static Dictionary<DateTime, Tuple<String, List<WeakReference>>> _unregistredReferences;
        /// <summary>
        /// Running number added to each description, so repeated registrations of the same content
        /// type get distinct keys.
        /// </summary>
        private static int count;
        private static bool _isActive;

        static CheckControlDisposingCorrectness()
        {
            _timer = new DispatcherTimer();
            _registredReferences = new Dictionary<String, List<WeakReference>>();
            _unregistredReferences = new Dictionary<DateTime, Tuple<String, List<WeakReference>>>();
            count = 0;
            _isActive = false;

            _timer.Tick += new EventHandler(_timer_Tick);
            // The interval is the configured value in whole seconds, e.g. 5 gives a 5-second tick.
            // The same value is also the minimum age an unregistered entry must reach before it is
            // checked.
            _timer.Interval = new TimeSpan(0, 0, ConfigBase.ApplicationSettings.CheckControlDisposingCorrectnessTimeSpan);

            // The timer starts only once IsActive is set to true.
            if (_isActive)
            {
                _timer?.Start();
            }
        }

        /// <summary>
        /// Assign debug output
        /// </summary>
        public static TextWriter TextWriter { get; set; }

        /// <summary>
        /// Activate checks during debug session
        /// </summary>
        public static bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value)
                {
                    return;
                }

                // While the setting forbids the check, changes are ignored, so IsActive stays
                // false.
                if (!ConfigBase.ApplicationSettings.AllowCheckControlDisposingCorrectness)
                {
                    return;
                }

                _isActive = value;

                // Turning on starts the timer if it is not running, and turning off stops it.
                // Controls registered while inactive are not recorded, so only windows created
                // after activation are tracked.
                if (value)
                {
                    if (_timer?.IsEnabled == false)
                    {
                        _timer?.Start();
                        return;
                    }
                }

                if (!value)
                {
                    _timer?.Stop();
                }
            }
        }

        /// <summary>
        /// Check if method is allowed for using
        /// </summary>
        public static bool AllowCheckControlDisposingCorrectness
        {
            get 
            { 
                // Every public method and the timer tick check this before doing any work.
                return ConfigBase.ApplicationSettings.AllowCheckControlDisposingCorrectness && IsActive;
            }
        }

        /// <summary>
        /// Check if a control is disposed correctly
        /// </summary>
        public static bool IsUnregistredReferencesCacheEmpty 
        {
            get 
            {
                // True when nothing is waiting to be checked: either nothing was unregistered, or
                // the timer has checked and removed every entry.
                return _unregistredReferences.Count == 0;
            }
        }

        private static void WriteLine(String message)
        {
            // Null or empty messages are dropped. Others go to the optional TextWriter and always
            // to Trace.
            if (String.IsNullOrEmpty(message))
            {
                return;
            }

            TextWriter?.WriteLine(message);
            Trace.WriteLine(message);
        }

        private static void _timer_Tick(object sender, EventArgs e)
        {
            // Code for check disposing control correctness
            // General algo:
            // - WeakReference created on RegisterControl
            // - WeakReference added to _unregistredReferences on UnregisterControl 
            // - Timer tick when some control object alive
            // - Check alive objects and remove from _unregistredReferences their strong references
            // - Check for member variables in alive objects

            if (!AllowCheckControlDisposingCorrectness)
            {
                return;
            }

            // Skips the costly collection below until at least one entry is older than the
            // configured span.
            if (!_unregistredReferences.Keys.Any(k => ((DateTime.Now - k).TotalSeconds > ConfigBase.ApplicationSettings.CheckControlDisposingCorrectnessTimeSpan)))
            {
                return;
            }

            // Collecting, waiting for finalizers and collecting again also frees objects released
            // only by finalization, before the weak references are tested.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            try
            {
                bool someObjectsAreAlive = false;

                // Loops over a copy so entries can be removed from the original during the loop.
                var keys = new Dictionary<DateTime, Tuple<String, List<WeakReference>>>(_unregistredReferences);

                foreach (DateTime dt in keys.Keys)
                {
                    // Younger entries are left for a later tick.
                    if ((DateTime.Now - dt).TotalSeconds < ConfigBase.ApplicationSettings.CheckControlDisposingCorrectnessTimeSpan)
                    {
                        continue;
                    }

                    Tuple<String, List<WeakReference>> obj = keys[dt];

                    for (int i = 0; i < obj.Item2.Count; i++)
                    {
                        WeakReference r = obj.Item2[i];

                        if (r.IsAlive)
                        {
                            someObjectsAreAlive = true;

                            // A match means the alive object's ToString() appears in the
                            // description, as the content's does. Other alive objects are reported
                            // by their own ToString().
                            if (obj.Item1.Contains(r.Target.ToString()))
                            {
                                WriteLine("+++> " + obj.Item1 + " IsAlive!");

                                if (ConfigBase.ApplicationSettings.CheckControlDisposingCorrectnessWriteDetailedInformation)
                                {
                                    BindingFlags bindingFlags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

                                    String eventHandlers = string.Empty;

                                    // Methods declared on the alive object's type whose signature
                                    // text contains EventArgs are listed as event handlers to
                                    // inspect.
                                    foreach (MethodInfo mi in r.Target.GetType().GetMethods(bindingFlags))
                                    {
                                        if (mi.ToString().Contains("EventArgs"))
                                        {
                                            eventHandlers = eventHandlers + Environment.NewLine + mi.Name;
                                        }
                                    }

                                    if (!String.IsNullOrEmpty(eventHandlers))
                                    {
                                        WriteLine("Please check member variables of reference type and this event handlers: " + eventHandlers);
                                    }
                                }
                            }
                            else
                            {
                                WriteLine("+++> " + r.Target?.ToString() + " of " + obj.Item1 + " IsAlive!");
                            }
                        }
                    }

                    // The entry is removed after one check, whether or not anything was alive, so
                    // each unregistered window is reported at most once.
                    _unregistredReferences.Remove(dt);
                }

                if (!someObjectsAreAlive)
                {
                    WriteLine("+++> No disposing problems!");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failing check never stops the
                // timer.
                WriteLine("+++> CheckControlDisposingCorrectness exception = " + ex.Message);
            }
        }

        /// <summary>
        /// For a tool window that swaps its content: drops its current registration without queuing
        /// it for the leak check. It then registers the window again, so the new control and
        /// content are tracked under a new description.
        /// </summary>
        public static void UpdateWizardContent(DentalToolWindowBase dtwb)
        {
            // Avoid raising an error if the construction of the tool window was broken
            if (dtwb == null)
            {
                return;
            }

            if (!AllowCheckControlDisposingCorrectness)
            {
                return;
            }

            var keys = new Dictionary<String, List<WeakReference>>(_registredReferences);

            foreach (String key in keys.Keys)
            {
                if (keys[key].Count > 0)
                {
                    WeakReference r = keys[key][0];

                    if (r != null && r.Target == dtwb)
                    {
                        _registredReferences.Remove(key);
                    }
                }
            }

            RegisterControl(dtwb);
        }

        public static void RegisterControl(DentalToolWindowBase dtwb)
        {
            // Avoid raising an error if the construction of the tool window was broken
            if (dtwb == null)
            {
                return;
            }

            if (!AllowCheckControlDisposingCorrectness)
            {
                return;
            }

            var references = new List<WeakReference>();
            if (dtwb != null)
            {
                references.Add(new WeakReference(dtwb));
                if (dtwb.Control != null)
                {
                    references.Add(new WeakReference(dtwb.Control));
                }

                // Content and processor are tracked only when the control implements
                // IHostedContent.
                if (dtwb.Control is IHostedContent)
                {
                    references.Add(new WeakReference(dtwb.ControlContent));

                    var item = dtwb.ControlContent as IProcessorControlProcessor;
                    if (item != null && item.GetProcessor() != null)
                    {
                        references.Add(new WeakReference(item.GetProcessor()));
                    }
                }
            }

            // The first registration gets 0, so a window without content is described as
            // "unknown_0". With content named page, the description becomes the content's text +
            // "_0(Name=page)".
            int elementId = count++;
            string elementDesc = "unknown" + "_" + elementId;
            if (dtwb.ControlContent != null)
            {
                elementDesc = dtwb.ControlContent + "_" + elementId;
                if (!String.IsNullOrEmpty((dtwb.ControlContent as FrameworkElement)?.Name))
                {
                    elementDesc = elementDesc + "(Name=" + (dtwb.ControlContent as FrameworkElement).Name + ")";
                }
            }

            if (references.Count > 0)
            {
                _registredReferences[elementDesc] = references;
            }

            // For ControlDescriptionPage content only the log line is skipped; the registration
            // above still happens.
            if (dtwb.ControlContent?.ToString() != "DentalProcessorControls.ControlDescriptionPage")
            {
                WriteLine("+++> " + elementDesc + " created!");
            }
        }

        /// <summary>
        /// Finds the registration whose first weak reference points at this tool window and moves
        /// it to the time-keyed dictionary for the timer. Registrations with empty lists found
        /// along the way are dropped.
        /// </summary>
        public static void UnregisterControl(DentalToolWindowBase dtwb)
        {
            // Avoid raising an error if the construction of the tool window was broken
            if (dtwb == null)
            {
                return;
            }

            if (!AllowCheckControlDisposingCorrectness)
            {
                return;
            }

            var keys = new Dictionary<String, List<WeakReference>>(_registredReferences);

            foreach (String key in keys.Keys)
            {
                if (keys[key].Count > 0)
                {
                    WeakReference r = keys[key][0];

                    if (r != null && r.Target == dtwb)
                    {
                        _registredReferences.Remove(key);
                        // Keyed by the current time; the timer checks this entry once it is older
                        // than the configured span.
                        _unregistredReferences[DateTime.Now] = new Tuple<string, List<WeakReference>>(key, keys[key]);

                        WriteLine("+++> " + key + " disposed!");
                    }
                }
                else
                {
                    _registredReferences.Remove(key);
                }
            }
        }
    }
}
