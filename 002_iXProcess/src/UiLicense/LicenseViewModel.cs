/*
 * Drives the license window. It builds a text summary of licensed features from LicenseManager and
 * offers file-dialog actions to request a license, install one, or move one between PCs. Each
 * action reports its outcome through LicenseInfo, which the view shows as its main text. The
 * request action also fills LinkText and raises ShowLicenseRequest for a separate panel that can
 * be copied to the clipboard. ShowLicenseInfo runs at construction and again after some actions,
 * and it resets the three transfer enable flags from the current feature count. Once the view is
 * attached, a native message hook is installed so that title-bar double-clicks are swallowed.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using Caliburn.Micro;
using DalveRix.Logging;
using P1License;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Window = System.Windows.Window;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Logger = DalveRix.Logging.Logger;

namespace iXProcess.UiLicense
{
    /// <summary>
    /// Window view model built on UiWindow. Its public On* methods are the actions the view
    /// invokes, and they share LicenseInfo as the one status output.
    /// </summary>
    internal class LicenseViewModel : UiWindow
    {
        /// <summary>
        /// Backing field for LicenseInfo; every action overwrites it with its latest result or
        /// error text.
        /// </summary>
        private string _licenseInfo;

        /// <summary>
        /// Tooltip texts are get-only properties so the view can bind to them; they are never
        /// changed at runtime.
        /// </summary>
        public string ToolTipLicenseInfo { get; } = "Show license information and what features are enabled";
        public string ToolTipRequestLicense { get; } = "Generate a fingerprint file to be send to IxdeVik";
        public string ToolTipInstallLicense { get; } = "Install a license file received from IxdeVik";
        public string ToolTipRequestLicenseOther { get; } = "Generate a fingerprint file to used to transfer license from another PC";
        public string ToolTipGenerateLicenseOther { get; } = "Transfer license to another PC based on a fingerprint file from the other PC\n" +
                                                             "(Use 'Request From Other PC' on the other PC to generate the fingerprint file)";

        public string ToolTipInstallLicenseOther { get; } = "Install a license file received from another PC";

        /// <summary>
        /// Calling ShowLicenseInfo here fills LicenseInfo and the enable flags before the view
        /// first binds to them.
        /// </summary>
        public LicenseViewModel(P1WindowsFoundation.KeyboardManager.IPreviewKeyboardHandler keyboardHandler) : base("License", "iX Process License", keyboardHandler)
        {
            Logger.LogInformation("open license");
            ShowLicenseInfo();
        }

        protected override void OnViewLoaded(object view)
        {
            // The title bar's close callback closes this window through Caliburn's TryCloseAsync,
            // the same path OnReturn uses.
            TitleBar = new P1WindowsFoundation.UiTitleBar.TitleBarViewModel(this, () =>
            {
                TryCloseAsync();
            });
            // TitleBar is an auto-property without change notification, so the binding only picks
            // up the new instance through this explicit notify.
            NotifyOfPropertyChange("TitleBar");
            base.OnViewLoaded(view);
            // This runs after base loading, so the demo title replaces whatever title the base
            // class set.
            if (LicenseManager.IsDemoVendor())
            {
                WindowTitle = "Demo License";
            }
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            // The native window handle only exists once SourceInitialized fires, so the hook is
            // attached from that event and not here.
            if (view is LicenseView licenseView)
            {
                licenseView.SourceInitialized += myClass_SourceInitialized;
            }
        }

        void myClass_SourceInitialized(object sender, System.EventArgs e)
        {
            // Gets the HWND of the hosting window and adds WndProc to its message chain, so
            // WndProc sees every Win32 message before WPF handles it.
            var helper = new WindowInteropHelper(this.Window);
            var source = HwndSource.FromHwnd(helper.Handle);
            source.AddHook(new HwndSourceHook(WndProc));
        }


        /// <summary>
        /// Win32 message id for a left-button double-click on the non-client area, such as the
        /// title bar.
        /// </summary>
        private int WM_NCLBUTTONDBLCLK { get { return 0xA3; } }

        /// <summary>
        /// Marking that message handled stops default processing, so a title-bar double-click no
        /// longer maximizes or restores the window. All other messages stay unhandled, and the
        /// return value is always zero.
        /// </summary>
        nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            if (msg == WM_NCLBUTTONDBLCLK)
            {
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Caliburn's Set only raises PropertyChanged when the value actually differs, so assigning
        /// the same text again does not refresh the view.
        /// </summary>
        public string LicenseInfo
        {
            get { return _licenseInfo; }
            set
            {
                Set(ref _licenseInfo, value, "LicenseInfo");
            }

        }

        /// <summary>
        /// Rebuilds the feature summary from LicenseManager and hides the request panel. It also
        /// sets the transfer flags: with no enabled feature the PC can receive a license, otherwise
        /// it can give one away.
        /// </summary>
        public void ShowLicenseInfo()
        {
            // ShowLicenseRequest is a plain auto-property, so the view needs this explicit notify
            // to hide the panel.
            ShowLicenseRequest = false;
            NotifyOfPropertyChange(() => ShowLicenseRequest);

            var info = "";
            info = string.Format($"Features:\n");
            int featCount = 0;
            // Walks every value of the Feature enum, and IsFeatureAvailable is queried for each
            // one.
            foreach (LicenseManager.Feature feature in Enum.GetValues(typeof(LicenseManager.Feature)))
            {
                var enabled = LicenseManager.IsFeatureAvailable(feature, false);
                // Only values above 110 are candidates for listing, and of those only Slicer and
                // SlicerCameraControl are printed. featCount still counts enabled features of
                // every value, listed or not.
                if ((int)feature > 110)
                {
                    if (feature == LicenseManager.Feature.Slicer || feature == LicenseManager.Feature.SlicerCameraControl)
                    {
                        var expired = LicenseManager.IsFeatureExpired(feature) ? " (expired)" : "";
                        string exp = "";
                        var type = LicenseManager.GetFeatureType(feature);
                        var date = LicenseManager.GetFeatureExpirationDate(feature);
                        // A feature without an expiration date gets no date text, and exp stays
                        // empty.
                        if (date != null)
                        {
                            exp = " Expire Date: " + date.Value.ToShortDateString();
                        }
                        // The feature name plus colon is left-aligned in a 32-character field. For
                        // example, "Slicer:" (7 characters) gets 25 trailing spaces before the
                        // status, type, date and expired suffix.
                        info += string.Format($"  iX Process:    {feature.ToString()+":",-32} {(enabled ? "Enabled" : "Disabled")}   ({type}) {exp} {expired}\n");
                    }
                }
                if (enabled) featCount++;
            }
            // With no enabled feature of any value, the "No iX Process license found" heading is
            // put in front of the feature list.
            if (featCount == 0)
            {
                info = string.Format($"No iX Process license found\n\n") + info;
            }
            info += "\n";
            // The two legacy checks are independent, so either line, both, or neither can appear.
            if (LicenseManager.IsLegacyLicenseAvailable())
            {
                info += string.Format($"  {"iX Flight legacy:",-32} {"Present"}\n");
            }
            if (LicenseManager.IsLegacyLicenseWithRieglAvailable())
            {
                info += string.Format($"  {"iX Flight legacy (Riegl):",-32} {"Present"}\n");
            }

            LicenseInfo = info;
            // The flags are set only after LicenseInfo, and they come from the same featCount used
            // for the heading.
            if (featCount == 0)
            {
                IsInstallFromOtherPcEnabled = true;
                IsRequestFromOtherPcEnabled = true;
                IsTransferToOtherPcEnabled = false;
            }
            else
            {
                IsInstallFromOtherPcEnabled = false;
                IsRequestFromOtherPcEnabled = false;
                IsTransferToOtherPcEnabled = true;
            }
        }

        /// <summary>
        /// View action that re-renders the summary; this also hides any request panel left from
        /// OnRequestLicense.
        /// </summary>
        public void OnLicenseInfo()
        {
            ShowLicenseInfo();
        }


        /// <summary>
        /// Install from file
        /// </summary>
        public void OnInstallLicense()
        {
            // The first filter entry (.v2cp) is the dialog's default file type.
            InstallLicense("License file (.v2cp)|*.v2cp|License file (.v2c)|*.v2c|License file (.h2h)|*.h2h");
        }

        /// <summary>
        /// Get license request file and save in file system
        /// </summary>
        public void OnRequestLicense()
        {
            // Gets the request text from LicenseManager and lets the user save it as a .c2v file.
            // On success, it fills LinkText with the saved path and instructions for sending the
            // file.
            try
            {
                var request = LicenseManager.GetLicenseRequest();
                // Only null is rejected here; an empty string would still be written to the file.
                if (request == null)
                {
                    Logger.LogError("Unable to retrieve fingerprint data");
                    LicenseInfo = "Error getting license request data";
                    return;
                }

                // The using block disposes the Windows Forms dialog even when writing throws.
                using (var filedlg = new SaveFileDialog()
                {
                    FileName = "iXProcessLicenseRequest",
                    DefaultExt = "c2v",
                    Filter = "License request file (.c2v)|*.c2v"
                })
                {

                    var result = filedlg.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        // The panel is shown before the file is written, so a write exception
                        // leaves it visible with the previous LinkText.
                        ShowLicenseRequest = true;
                        NotifyOfPropertyChange(() => ShowLicenseRequest);

                        var fstream = new StreamWriter(filedlg.OpenFile());
                        fstream.Write(request);
                        fstream.Close();

                        // Three items are built: the saved path, the instruction, and a contact
                        // entry flagged IsLink. OnCopyText joins all three texts.
                        LinkText = new ObservableCollection<LinkItem>()
                        {
                            new LinkItem()
                            {
                                Text = "Successfully saved the LicenseRequest to File:\n\n\t" + filedlg.FileName+ "\n\n", IsLink = false

                            },
                            new LinkItem()
                            {
                                Text = "IxdeVik support will handle your request.\nPlease send the c2v file to",
                                IsLink = false
                            },
                              new LinkItem()
                            {
                                Text = "license@ixdevik.example",
                                IsLink = true
                            }
                        };

                        // LinkText is a plain auto-property, so replacing it requires this manual
                        // notify.
                        NotifyOfPropertyChange("LinkText");
                    }
                }
            }
            catch (Exception e)
            {
                // A failure is only logged; LicenseInfo keeps its previous text.
                Logger.LogError("Exception on open license file. " + e.Message);
            }
        }

        /// <summary>
        /// LinkText stays null until OnRequestLicense saves a request file.
        /// </summary>
        public ObservableCollection<LinkItem> LinkText { get; set; }



        /// <summary>
        /// These three flags are always set together by ShowLicenseInfo, from whether any feature
        /// is enabled.
        /// </summary>
        private bool _isRequestFromOtherPcEnabled = false;
        private bool _isTransferToOtherPcEnabled;
        private bool _isInstallFromOtherPcEnabled;

        public bool IsRequestFromOtherPcEnabled
        {
            get => _isRequestFromOtherPcEnabled;
            set { Set(ref _isRequestFromOtherPcEnabled, value, nameof(IsRequestFromOtherPcEnabled)); }
        }

        public bool IsTransferToOtherPcEnabled
        {
            get => _isTransferToOtherPcEnabled;
            set { Set(ref _isTransferToOtherPcEnabled, value, nameof(IsTransferToOtherPcEnabled)); }
        }

        public bool IsInstallFromOtherPcEnabled
        {
            get => _isInstallFromOtherPcEnabled;
            set { Set(ref _isInstallFromOtherPcEnabled, value, nameof(IsInstallFromOtherPcEnabled)); }
        }

        /// <summary>
        /// IsProjectOpen is set from outside this class; while it is true, OnTransferToOtherPC
        /// refuses to run.
        /// </summary>
        public bool IsProjectOpen { get; set; } = false;

        /// <summary>
        /// ShowLicenseRequest is true only between a saved request and the next install or
        /// ShowLicenseInfo call.
        /// </summary>
        public bool ShowLicenseRequest { get; set; } = false;

        public void OnInstallLicenseFromOtherPc()
        {
            // Same install path as OnInstallLicense; only the offered file types differ, with .h2h
            // as the default here.
            InstallLicense("License file (.h2h)|*.h2h|License file (.v2c)|*.v2c");
        }

        /// <summary>
        /// LinkItem is one text fragment of the request panel, and IsLink marks the fragment that
        /// the view may present as a link.
        /// </summary>
        public class LinkItem : PropertyChangedBase
        {
            public string Text { get; set; }
            public bool IsLink { get; set; }
        }

        /// <summary>
        /// Both install actions share this method. It reads the chosen file as text, hands it to
        /// LicenseManager.InstallLicense, and shows the receipt text on success and on failure.
        /// </summary>
        private void InstallLicense(string filter)
        {
            try
            {
                using (var OpenFile = new OpenFileDialog())
                {
                    OpenFile.Filter = filter;

                    var result = OpenFile.ShowDialog();

                    if (result == DialogResult.OK)
                    {
                        ShowLicenseRequest = false;
                        NotifyOfPropertyChange(() => ShowLicenseRequest);
                        var licenseKey = File.ReadAllText(OpenFile.FileName);
                        // receipt is passed by ref and is shown in both outcomes, as the success
                        // receipt or the failure reason.
                        string receipt = new("");
                        if (LicenseManager.InstallLicense(licenseKey, ref receipt))
                        {
                            LicenseInfo = "License successfully installed\n\n" + receipt + "\n\nRestart application for the license to take effect";


                            // LicenseManager is reinitialized right after a successful install,
                            // yet the message still tells the user to restart the application.
                            LicenseManager.ReInitialize();
                        }
                        else
                        {
                            LicenseInfo = "License installation failed:\n\n" + receipt;
                        }

                    }
                }

            }
            catch (Exception e)
            {
                // A read or install exception is only logged, and LicenseInfo keeps its previous
                // text.
                Logger.LogError("Exception on open license file. " + e.Message);
            }
        }

        /// <summary>
        /// Transfer to another PC
        /// </summary>
        public void OnTransferToOtherPC()
        {
            try
            {
                // The transfer is blocked while a project is open; the popup explains why and
                // nothing else changes.
                if (IsProjectOpen)
                {
                    PopupMessage.Show(-1, "License", "Cannot transfer a license while a project is open");
                    return;
                }


                // Step one reads the .c2c recipient file produced by OnRequestFromOtherPC on the
                // other PC.
                var openFileDlg = new OpenFileDialog();
                openFileDlg.Filter = "License file (.c2c)|*.c2c";
                var result = openFileDlg.ShowDialog();
                if (result == DialogResult.OK)
                {
                    var request = File.ReadAllText(openFileDlg.FileName);
                    string resultTransfer = new("");
                    // On success, resultTransfer holds the license data that is saved below as the
                    // .h2h file. On failure, it holds the reason, and the method stops before the
                    // save dialog.
                    if (LicenseManager.TransferLicense(request, ref resultTransfer))
                    {
                        LicenseInfo = "License successfully transferred\n\n" + resultTransfer;

                    }
                    else
                    {
                        LicenseInfo = "License transfer failed:\n\n" + resultTransfer;
                        return;
                    }

                    // If this save dialog is cancelled, the transfer has already succeeded and
                    // LicenseInfo keeps the "successfully transferred" text.
                    var filedlg = new SaveFileDialog();
                    filedlg.FileName = "License";
                    filedlg.DefaultExt = "h2h";
                    filedlg.Filter = "License file (.h2h)|*.h2h";


                    result = filedlg.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        var fstream = new StreamWriter(filedlg.OpenFile());
                        fstream.Write(resultTransfer);
                        fstream.Close();
                        // The instruction points the other PC to its "Install From Other PC"
                        // action, which is OnInstallLicenseFromOtherPc.
                        var msg = string.Format($"Successfully saved the LicenseRequest to File:\n\n\t{filedlg.FileName}\n\n") +
                                  string.Format($"Go to Help->License on the PC you want to receive the license, and select\n\n\tInstall From Other PC");
                        LicenseInfo = msg;

                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Exception on open license file. " + e.Message);
            }
        }

        /// <summary>
        /// First step of moving a license to this PC: it saves this PC's recipient info as a .c2c
        /// file for the other PC to use in OnTransferToOtherPC.
        /// </summary>
        public void OnRequestFromOtherPC()
        {
            try
            {
                var request = LicenseManager.GetRecipientInfo();
                // Null and empty are both rejected here, unlike in OnRequestLicense, which only
                // checks null.
                if (String.IsNullOrEmpty(request))
                {
                    Logger.LogError("Unable to retrieve fingerprint data");
                    LicenseInfo = "Error getting license request data";
                    return;
                }

                var filedlg = new SaveFileDialog();
                filedlg.FileName = "LicenseRequest";
                filedlg.DefaultExt = "c2c";
                filedlg.Filter = "License request file (.c2c)|*.c2c";


                var result = filedlg.ShowDialog();
                if (result == DialogResult.OK)
                {
                    var fstream = new StreamWriter(filedlg.OpenFile());
                    fstream.Write(request);
                    fstream.Close();
                    var msg = string.Format($"Successfully saved the License Request to File:\n\n\t{filedlg.FileName}\n\n") +
                              string.Format($"Go to Help->License on the PC you want to transfer from, and select\n\n\tTransfer To Other PC");
                    LicenseInfo = msg;
                    // LicenseManager is reinitialized only after the file is saved; a cancelled
                    // dialog skips it.
                    LicenseManager.ReInitialize();
                }
                else
                {
                    // cancel
                    ShowLicenseInfo();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Exception on requesting fingerprint file. " + e.Message);
            }
        }

        /// <summary>
        /// Opens the text of the clicked TextBlock through the shell, so its default handler for
        /// that kind of link runs. UseShellExecute is needed for a non-executable target. A failure
        /// is logged as information only.
        /// </summary>
        public void GoToUrl(Object sender)
        {
            var link = (sender as TextBlock).Text; ;

            try
            {
                Process.Start(new ProcessStartInfo() { FileName = link, UseShellExecute = true });

            }
            catch (Exception e)
            {
                Logger.LogInformation("URL did not work. " + e.Message);
            }
        }

        /// <summary>
        /// Texts are joined with no separator. The first item ends in "\n\n", but the instruction
        /// item has no trailing newline, so the contact text follows it directly on the same line.
        /// </summary>
        public void OnCopyText()
        {
            var copytext = "";
            foreach (var link in LinkText)
            {
                copytext += link.Text;
            }
            System.Windows.Clipboard.SetText(copytext);
        }

        /// <summary>
        /// Opens the view's "PopupMenu" context menu at the mouse position. It returns silently
        /// when the view is not a FrameworkElement or the resource is not a ContextMenu.
        /// </summary>
        public void OnPopup(object sender, RoutedEventArgs e)
        {
            if (!(this.GetView() is System.Windows.FrameworkElement view)) return;

            if (view.FindResource("PopupMenu") is ContextMenu contextMenu)
            {
                contextMenu.PlacementTarget = sender as UIElement;
                contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                contextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Closes the window the same way the title bar's close callback does.
        /// </summary>
        public void OnReturn()
        {
          
            TryCloseAsync();
        }

        /// <summary>
        /// Adds nothing to the base initialization and only passes the cancellation token through.
        /// </summary>
        protected override Task OnInitializeAsync(CancellationToken cancellationToken)
        {
            return base.OnInitializeAsync(cancellationToken);
        }

        /// <summary>
        /// TitleBar is assigned in OnViewLoaded, so it is null until the view has loaded.
        /// </summary>
        public P1WindowsFoundation.UiTitleBar.TitleBarViewModel TitleBar { get; private set; }
        public System.EventHandler SourceInitialized { get; } = null;
    }
}
