/*
 * Adapts the WinForms SaveFileDialog to ISaveFileDialog, forwarding most properties to one wrapped
 * instance. ShowDialog fills in a default title and file name, shows the dialog and, on OK, stores
 * the chosen file's folder in the static LastSelectedDirectory. Every new instance then offers
 * that folder as a custom place. If showing throws InvalidOperationException while a file name is
 * preset, the name is cleared and the dialog shown once more. Other failures are written to the
 * console and return false. InitialDirectory and custom places take only folders that exist.
 */
using DentalConfig;

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Forms;



namespace DentalGUIHelper
{
    public class SaveFileDialog : ISaveFileDialog
    {
        /// <summary>
        /// Shared by all instances; it stays null until a dialog is confirmed with a file whose
        /// folder exists.
        /// </summary>
        public static string LastSelectedDirectory = null;

        /// <summary>
        /// One wrapped dialog per instance; the property setters configure it before ShowDialog.
        /// </summary>
        System.Windows.Forms.SaveFileDialog sd = new System.Windows.Forms.SaveFileDialog();

        public SaveFileDialog()
        {
            // While LastSelectedDirectory is still null, AddCustomPlace skips it.
            AddCustomPlace(LastSelectedDirectory);
        }

        #region Variablen
        public bool RestoreDirectory
        {
            get { return sd.RestoreDirectory; }
            set { sd.RestoreDirectory = value; }
        }
        #endregion
        #region Öffentliche Methoden
        public bool ShowDialog()
        {
            try
            {
                // A null or empty title is replaced by the vendor product name from the
                // application settings.
                if (sd.Title == null || sd.Title == "")
                    sd.Title = ConfigBase.ApplicationSettings.VendorProductName;
                if (sd.FileName == null)
                    sd.FileName = "";
                // The 'as' cast yields null when there is no application, no main window, or the
                // window does not implement IWin32Window; the dialog is then shown with a null
                // owner.
                System.Windows.Forms.IWin32Window owner = System.Windows.Application.Current?.MainWindow as System.Windows.Forms.IWin32Window;
                bool dialogresult = sd.ShowDialog(owner) == DialogResult.OK;
                if (dialogresult)
                {
                    try
                    {
                        // GetDirectoryName can throw on a malformed path; any failure here only
                        // leaves LastSelectedDirectory unchanged.
                        var dir = Path.GetDirectoryName(sd.FileName);
                        if (Directory.Exists(dir))
                            LastSelectedDirectory = dir;
                    }
                    catch (Exception) { }
                }
                return dialogresult;
            }
            catch (InvalidOperationException ioex)
            {
                Console.WriteLine(ioex?.ToString());
                // The retry happens only if a file name was preset; otherwise control falls
                // through to return false.
                if (sd.FileName != null && sd.FileName != "")
                {
                    sd.FileName = "";
                    try
                    {
                        var owner = System.Windows.Application.Current?.MainWindow as System.Windows.Forms.IWin32Window;
                        var ret = sd.ShowDialog(owner) == DialogResult.OK;
                        // The first exception is reported only after the second attempt has
                        // returned, and that attempt's result is what the caller gets.
                        ErrorReporting.HandleException(ioex);
                        return ret;
                    }
                    catch (Exception exc)
                    {
                        // If the retry also throws, that exception is reported and the method
                        // returns false below.
                        ErrorReporting.HandleException(exc);
                    }
                }
            }
            catch (Exception ex)
            { Console.WriteLine(ex?.ToString()); }
            // Reached only after an exception that was not recovered by the retry.
            return false;
        }

        public string FileName
        {
            get { return sd.FileName; }
            set { sd.FileName = value; }
        }
        public string Filter
        {
            get { return sd.Filter; }
            set { sd.Filter = value; }
        }
        public bool OverwritePrompt
        {
            get { return sd.OverwritePrompt; }
            set { sd.OverwritePrompt = value; }
        }
        /// <summary>
        /// Obtiene o establece un valor que indica si el cuadro de dialogo agrega una extensión al nombre de archivo
        /// si el usuario omite la extensión.
        /// </summary>
        /// <returns>
        /// true si el cuadro de dialogo agrega una extensión al nombre de archivo si el usuario omite la extensión; de lo contrario, false. El valor predeterminado es true.
        /// </returns>
        public bool AddExtension
        {
            get { return sd.AddExtension; }
            set { sd.AddExtension = value; }
        }
        public string Title
        {
            get { return sd.Title; }
            set { sd.Title = value; }
        }
        public bool SupportMultiDottedExtensions
        {
            get { return sd.SupportMultiDottedExtensions; }
            set { sd.SupportMultiDottedExtensions = value; }
        }
        public int FilterIndex
        {
            get { return sd.FilterIndex; }
            set { sd.FilterIndex = value; }
        }
        public string InitialDirectory
        {
            get { return sd.InitialDirectory; }
            set
            {
                try
                {
                    // Null or empty clears the initial directory.
                    if (value == null || value == "")
                        sd.InitialDirectory = "";
                    else
                    {
                        sd.InitialDirectory = value;

                        // A folder that does not exist is reset to "" and reported through an
                        // exception caught just below, so the setter never throws to the caller.
                        if (!Directory.Exists(sd.InitialDirectory))
                        {
                            sd.InitialDirectory = "";
                            throw new Exception("Invalid InitialDirectory:" + value);
                        }
                    }
                }
                catch (Exception exc)
                {
                    ErrorReporting.HandleException(exc);
                }
            }
        }
        public string DefaultExt
        {
            get { return sd.DefaultExt; }
            set { sd.DefaultExt = value; }
        }

        public void AddCustomPlace(string projectDir)
        {
            try
            {
                // Null, empty or missing folders are ignored, as is any exception from the check
                // or from Add.
                if (!string.IsNullOrEmpty(projectDir) && Directory.Exists(projectDir))
                {
                    sd.CustomPlaces.Add(projectDir);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Applies the same rule to each entry; a null sequence is ignored, and one failing entry
        /// does not stop the rest.
        /// </summary>
        public void AddCustomPlaces(IEnumerable<string> strings)
        {
            if (strings != null)
            {
                foreach (string place in strings)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(place) && Directory.Exists(place))
                        {
                            sd.CustomPlaces.Add(place);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        #endregion
    }
}
