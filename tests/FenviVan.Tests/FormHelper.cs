using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FenviVan;
using Xunit;

// Form tests share the Settings, the saved .cfg and the one UI thread: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenviVan.Tests
{
    /// <summary>
    /// Runs a test on the one UI thread of the tests (Mono delivers BackgroundWorker events to the
    /// first UI thread it saw) with a FenviVanForm, and reaches the form's private members.
    /// Settings and the saved .cfg go to a fresh temp folder; the dock settings point at 127.0.0.1.
    /// </summary>
    public static class FormHelper
    {
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "fenvivan-tests-" + Guid.NewGuid().ToString("N"));
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        static readonly BlockingCollection<Action> uiQueue = new BlockingCollection<Action>();
        static readonly System.Collections.Generic.List<System.Windows.Forms.Timer> answerers = new System.Collections.Generic.List<System.Windows.Forms.Timer>();

        static FormHelper()
        {
            var ui = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (var action in uiQueue.GetConsumingEnumerable())
                {
                    action();
                }
            });
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Home);
            ReloadSettings();
        }

        /// <summary>
        /// Reads the saved settings again (as a restart would) and points the dock settings at
        /// this machine again.
        /// </summary>
        public static void ReloadSettings()
        {
            Settings.Reload();
            Setting("DiscoveryAddress", "127.0.0.1");
            Setting("IrPortName", "/dev/null-no-port");
        }

        public static ApplicationSettingsBase Settings
        {
            get { return (ApplicationSettingsBase)typeof(FenviVanForm).Assembly.GetType("FenviVan.Properties.Settings").GetProperty("Default").GetValue(null); }
        }

        public static void Setting(string name, object value)
        {
            Settings[name] = value;
        }

        /// <summary>
        /// A new empty folder below the test home.
        /// </summary>
        public static string NewFolder(string name = "dir")
        {
            var path = Path.Combine(Home, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(path);
            return path;
        }

        public static void Run(Action<FenviVanForm> test)
        {
            Exception failure = null;
            var done = new ManualResetEventSlim();
            uiQueue.Add(() =>
            {
                FenviVanForm form = null;
                try
                {
                    form = new FenviVanForm();
                    form.Show();
                    Application.DoEvents();
                    test(form);
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                finally
                {
                    answerers.ForEach(t => t.Dispose());
                    answerers.Clear();
                    if (form != null)
                    {
                        form.Dispose();
                    }
                    done.Set();
                }
            });
            done.Wait();
            if (failure != null)
            {
                throw new Exception("Form test failed: " + failure.Message, failure);
            }
        }

        public static T Get<T>(object target, string name)
        {
            var type = target.GetType();
            var field = type.GetField(name, All);
            if (field != null)
            {
                return (T)field.GetValue(target);
            }
            return (T)type.GetProperty(name, All).GetValue(target);
        }

        public static void Set(object target, string name, object value)
        {
            var type = target.GetType();
            var field = type.GetField(name, All);
            if (field != null)
            {
                field.SetValue(target, value);
            }
            else
            {
                type.GetProperty(name, All).SetValue(target, value);
            }
        }

        public static object Call(object target, string name, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(name, All).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Pumps the UI thread's messages until the condition holds or the time is up.
        /// </summary>
        public static bool Pump(Func<bool> until, int timeoutMs = 15000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!until())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// Answers the modal dialogs (message boxes) that the form opens with the given result, after
        /// handing each to seen. The timer ends with the test.
        /// </summary>
        public static System.Windows.Forms.Timer AnswerDialogs(DialogResult result, Action<Form> seen = null)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (var open in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    if (seen != null)
                    {
                        seen(open);
                    }
                    open.DialogResult = result;
                }
            };
            timer.Start();
            answerers.Add(timer);
            return timer;
        }
    }
}
