/*
 * Runs a tray-icon desktop app that serves Thai national ID card data to web pages through a local
 * HTTP endpoint. Main creates the shared card reader object and a hidden status form, starts the
 * web server on its own thread, then runs the tray form's message loop until Exit, after which it
 * stops the server. Each GET to /json checks for a reader, checks this machine's C: volume serial
 * against a remote verification API, reads the card, saves JSON and photo files to a folder the
 * API names unless told not to, and returns the JSON. Status text from the server thread goes to
 * whichever form Program.mainForm points at.
 */
using System;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using ThaiNationalIDCard;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Management;
using PCSC;
using System.Net.Http;
using System.Configuration;

namespace ThaiIDCardReaderApp
{
    public class Program
    {
        /// <summary>
        /// Assigned on the server thread once the host is built; Main reads it after the tray loop
        /// ends, so it stays null if the server never got that far.
        /// </summary>
        private static WebApplication? app;
        /// <summary>
        /// Shared by every /json request; null when the reader library failed to initialise, in
        /// which case /json answers 500.
        /// </summary>
        private static ThaiIDCard? idCard;
        /// <summary>
        /// Target of every status message from the web handlers; SystemTrayForm points it at the
        /// open About dialog and back.
        /// </summary>
        public static AboutForm? mainForm;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Makes code-page encodings available to Encoding.GetEncoding for the whole process,
            // and is registered before any card object is created.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

            // Never shown; status updates from the server land on its label whenever no About
            // dialog is open.
            mainForm = new AboutForm();

            // Initialize the card reader
            try
            {
                // A failure here does not stop start-up: the app still runs, and /json reports the
                // missing reader.
                idCard = new ThaiIDCard();
            }
            catch (PCSCException ex)
            {
                idCard = null;
                // The message box blocks Main until dismissed, so the server and the tray icon
                // start only afterwards.
                MessageBox.Show($"Could not find any Smartcard reader: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                idCard = null;
                MessageBox.Show($"An error occurred while initializing the card reader: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Run web server in a separate thread
            var serverThread = new Thread(() =>
            {
                // app.Run blocks this thread until the host stops, so the UI thread below is never
                // held by the server.
                app = CreateWebApplication();
                app.Run("http://localhost:8081");
            });
            // Not a background thread, so the process stays alive until the server stops; Main
            // stops it after the tray loop returns.
            serverThread.Start();

            // Run the system tray application
            Application.Run(new SystemTrayForm());

            // After the application exits, stop the web server
            app?.StopAsync().Wait();
        }

        /// <summary>
        /// One client shared by all verification calls, so connections are reused across requests.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// Outcome of a verification call; every failure path returns IsVerified false with an
        /// empty SaveLocalPath.
        /// </summary>
        private class VerificationResult
        {
            public bool IsVerified { get; set; }
            public string? SaveLocalPath { get; set; }
        }

        /// <summary>
        /// Asks the remote API whether serialNumber is registered and where card data should be
        /// saved. Only a success status whose JSON body has a 'result' of 'yes' in any letter case
        /// verifies; a non-success status, malformed JSON, a network error or any other exception
        /// gives an unverified result. Example: a body with result YES and save_local clinic yields
        /// IsVerified true and SaveLocalPath clinic.
        /// </summary>
        private static async Task<VerificationResult> VerifySerialNumber(string serialNumber)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, $"http://api.vendor.example/verify?serial_no={serialNumber}");
                request.Headers.Add("Authorization", "Bearer YOUR_API_TOKEN");
                Console.WriteLine($"Verifying serial number: {serialNumber}");
                // These calls arrive from the server thread; UpdateStatus moves the label change
                // to the UI thread when needed.
                mainForm.UpdateStatus($"Verifying serial number: {serialNumber}");
                var response = await httpClient.SendAsync(request);

                Console.WriteLine($"API Response Status: {response.StatusCode}");
                var content = await response.Content.ReadAsStringAsync();
                Console.WriteLine($"API Response Content: {content}");
                mainForm.UpdateStatus($"API Response Content: {content}");

                // Non-success statuses fall through to the unverified return below without parsing
                // the body.
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        // Deserialize the JSON response into JsonElement directly
                        var jsonResponse = JsonSerializer.Deserialize<JsonElement>(content);

                        // Default values
                        string result = "";
                        // Both default to empty: a missing 'result' means not verified, and a
                        // missing 'save_local' leaves an empty path, which the /json handler
                        // treats as the save root rather than as None.
                        string saveLocalPath = "";

                        // Attempt to retrieve 'result'
                        if (jsonResponse.TryGetProperty("result", out JsonElement resultElement))
                        {
                            // A JSON null here makes result null, so the Equals call below throws
                            // and the general catch at the end returns unverified; a non-string
                            // value throws from GetString with the same outcome.
                            result = resultElement.GetString();
                        }

                        // Attempt to retrieve 'save_local'
                        if (jsonResponse.TryGetProperty("save_local", out JsonElement saveLocalElement))
                        {
                            // A JSON null gives a null path, which the /json handler replaces with
                            // an empty string when combining.
                            saveLocalPath = saveLocalElement.GetString();
                        }

                        // Only the word yes verifies; values such as true or 1 do not.
                        bool isVerified = result.Equals("yes", StringComparison.OrdinalIgnoreCase);
                        Console.WriteLine($"Verification result: {isVerified}");
                        Console.WriteLine($"Save local path: {saveLocalPath}");
                        mainForm.UpdateStatus($"Verification result: {isVerified}, Save local path: {saveLocalPath}");

                        return new VerificationResult { IsVerified = isVerified, SaveLocalPath = saveLocalPath };
                    }
                    catch (JsonException ex)
                    {
                        Console.WriteLine($"Error parsing JSON response: {ex.Message}");
                        mainForm.UpdateStatus($"Error parsing JSON response: {ex.Message}");
                        // Only malformed JSON lands here; a body that parses but is not an object
                        // makes TryGetProperty throw InvalidOperationException, which the outer
                        // general catch handles instead.
                        return new VerificationResult { IsVerified = false, SaveLocalPath = "" };
                    }
                }
                Console.WriteLine($"API request failed. Status code: {response.StatusCode}");
                mainForm.UpdateStatus($"API request failed. Status code: {response.StatusCode}");
                return new VerificationResult { IsVerified = false, SaveLocalPath = "" };
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine($"HTTP Request Error: {ex.Message}");
                mainForm.UpdateStatus($"HTTP Request Error: {ex.Message}");
                return new VerificationResult { IsVerified = false, SaveLocalPath = "" };
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Unexpected error verifying serial number: {ex.Message}");
                mainForm.UpdateStatus($"Unexpected error verifying serial number: {ex.Message}");
                return new VerificationResult { IsVerified = false, SaveLocalPath = "" };
            }
        }

        /// <summary>
        /// Builds, without starting, the web host with its CORS policy and the single /json
        /// endpoint; the caller runs it.
        /// </summary>
        public static WebApplication CreateWebApplication()
        {
            var builder = WebApplication.CreateBuilder();

            builder.Services.AddCors(options =>
            {
                // The setting is split on spaces and commas with empty pieces dropped, so two
                // origins written with a comma and a space between them give two allowed origins;
                // a missing or blank setting gives an empty list, so no cross-origin page may read
                // the responses.
                options.AddDefaultPolicy(policy =>
                {
                    // Only the web pages of the origins in the AllowedOrigins setting may read the card's data
                    policy.WithOrigins((ConfigurationManager.AppSettings["AllowedOrigins"] ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                          .AllowAnyMethod()
                          .AllowAnyHeader();
                });
            });

            var app = builder.Build();
            // Applies the default policy above to every endpoint, including /json below.
            app.UseCors();

            // Each call runs a full check, verify and read cycle; the status codes and the numeric
            // prefixes in the body (101 unregistered, 102 read failure, 103 reader error, 109
            // other error) tell the calling page which step failed.
            app.MapGet("/json", async context =>
            {
                if (idCard == null)
                {
                    context.Response.StatusCode = 500;
                    await context.Response.WriteAsync("Smart Card Reader not initialized.");
                    mainForm.UpdateStatus("Error: Smart Card Reader not initialized");
                    return;
                }

                try
                {
                    // Only the first reader in this list is ever read.
                    var readers = idCard.GetReaders();
                    string Sex = "";
                    // Checked before verification, so a missing reader costs no API call.
                    if (readers.Length == 0)
                    {
                        context.Response.StatusCode = 400;
                        await context.Response.WriteAsync("No smart card readers found.");
                        mainForm.UpdateStatus("Error: No smart card readers found.");
                        return;
                    }

                    // An empty string comes back when the WMI query fails, and that empty serial
                    // is still sent for verification.
                    string hddSerial = GetHDDSerial();
                    // Verification runs on every request and before the card is touched, so an
                    // unregistered machine never reads card data.
                    var verificationResult = await VerifySerialNumber(hddSerial);
                    if (!verificationResult.IsVerified)
                    {
                        context.Response.StatusCode = 403;
                        await context.Response.WriteAsync("101:Please register Serial_no on www.vendor.example");
                        // errorStatus pops up a message box, so this failure is seen even with no
                        // status form open.
                        mainForm.errorStatus("Error: Please register Serial_no on www.vendor.example");
                        return;
                    }

                    // Reads every field including the photo; a null result means the read failed
                    // without throwing.
                    var personal = idCard.readAllPhoto(readers[0]);

                    if (personal == null)
                    {
                        context.Response.StatusCode = 400;
                        await context.Response.WriteAsync("102:Failed to read smart card data.");
                        mainForm.UpdateStatus("Error: Failed to read smart card data.");
                        return;
                    }

                    string? photoBase64 = null;
                    // A card without photo data yields a JSON photo value of null.
                    if (personal.PhotoRaw != null)
                    {
                        photoBase64 = Convert.ToBase64String(personal.PhotoRaw);
                    }
                    // Codes 1 and 2 become Thai text labels; any other value, including null,
                    // passes through unchanged, and null becomes an empty string in the output.
                    if (personal.Sex == "1")
                    {
                        Sex = "ชาย";
                    }
                    else if (personal.Sex == "2")
                    {
                        Sex = "หญิง";
                    }
                    else
                    {
                        Sex = personal.Sex;
                    }

                    // Property names are serialised exactly as written; dates are formatted as
                    // year-month-day, such as 2030-01-31.
                    var result = new
                    {
                        citizenid = personal.Citizenid,
                        th_fullname = $"{personal.Th_Prefix} {personal.Th_Firstname} {personal.Th_Lastname}",
                        en_fullname = $"{personal.En_Prefix} {personal.En_Firstname} {personal.En_Lastname}",
                        birthday = personal.Birthday.ToString("yyyy-MM-dd"),
                        sex = Sex ?? "",
                        address = personal.Address,
                        issue = personal.Issue.ToString("yyyy-MM-dd"),
                        expire = personal.Expire.ToString("yyyy-MM-dd"),
                        issuer = personal.Issuer,
                        photo = photoBase64,
                    };

                    // Only a save_local of None, compared case-insensitively, skips saving; an
                    // empty or missing value still saves, into the root folder.
                    if (!string.Equals(verificationResult.SaveLocalPath, "None", StringComparison.OrdinalIgnoreCase))
                    {
                        // save_local comes from the API: the folder it names is kept inside C:\ThaiIDCard
                        string saveRoot = Path.GetFullPath("C:\\ThaiIDCard");
                        // Example: save_local clinic resolves to C:\ThaiIDCard\clinic; ..\Windows
                        // resolves to C:\Windows; an absolute path such as D:\data comes back from
                        // Combine unchanged.
                        string saveFolder = Path.GetFullPath(Path.Combine(saveRoot, verificationResult.SaveLocalPath ?? ""));
                        // Appending the separator to both sides stops a sibling such as
                        // C:\ThaiIDCardOld from passing the prefix test while the root itself
                        // still passes; any folder outside the root, like the last two examples
                        // above, falls back to the root.
                        if (!(saveFolder + Path.DirectorySeparatorChar).StartsWith(saveRoot + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                        {
                            saveFolder = saveRoot;
                        }

                        // Check if the file path exists
                        if (!Directory.Exists(saveFolder))
                        {
                            // A failed create is only reported; the writes below then fail and
                            // report their own errors, and the response is still sent.
                            try
                            {
                                Directory.CreateDirectory(saveFolder);
                            }
                            catch (Exception ex)
                            {
                                mainForm.UpdateStatus($"Error creating directory: {ex.Message}");
                            }
                        }

                        try
                        {
                            // Files are named by citizen ID, so reading the same card again
                            // overwrites its earlier files.
                            string jsonPath = Path.Combine(saveFolder, personal.Citizenid + ".json");
                            await File.WriteAllTextAsync(jsonPath, JsonSerializer.Serialize(result, new JsonSerializerOptions
                            {
                                Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                                WriteIndented = true
                            }));
                            mainForm.UpdateStatus($"JSON data saved: {jsonPath}");
                        }
                        catch (Exception ex)
                        {
                            mainForm.UpdateStatus($"Error saving JSON data: {ex.Message}");
                        }

                        if (personal.PhotoRaw != null)
                        {
                            try
                            {
                                string photoPath = Path.Combine(saveFolder, personal.Citizenid + ".jpg");
                                await File.WriteAllBytesAsync(photoPath, personal.PhotoRaw);
                                mainForm.UpdateStatus($"Photo saved: {photoPath}");
                            }
                            catch (Exception ex)
                            {
                                mainForm.UpdateStatus($"Error saving photo: {ex.Message}");
                            }
                        }
                    }
                    else
                    {
                        mainForm.UpdateStatus("Skipping local data save as per API instruction.");
                    }

                    // Same serializer options as the saved file, so the saved JSON and the
                    // response body have identical text.
                    context.Response.ContentType = "application/json; charset=utf-8";
                    await context.Response.WriteAsync(JsonSerializer.Serialize(result, new JsonSerializerOptions
                    {
                        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                        WriteIndented = true
                    }));
                    mainForm.UpdateStatus("Card data read and sent successfully.");
                }
                catch (PCSCException ex)
                {
                    // Reader errors get code 103 in the body; unlike the general case below, they
                    // set no status text.
                    context.Response.StatusCode = 500;
                    await context.Response.WriteAsync($"103:Smart Card Reader error: {ex.Message}");
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    await context.Response.WriteAsync($"109:An error occurred: {ex.Message}");
                    mainForm.UpdateStatus($"An error occurred: {ex.Message}");
                }
            });

            return app;
        }

        /// <summary>
        /// Reads the volume serial number of drive C: through the WMI Win32_LogicalDisk class,
        /// which is the volume's serial rather than a hardware serial. On any failure it reports
        /// the error and returns an empty string.
        /// </summary>
        private static string GetHDDSerial()
        {
            try
            {
                using ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"C:\"");
                disk.Get();
                return disk["VolumeSerialNumber"].ToString();
            }
            catch (Exception ex)
            {
                mainForm.UpdateStatus($"Error getting serial: {ex.Message}");
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Invisible form that owns the notification-area icon and its About and Exit menu;
    /// Application.Run on it keeps the UI message loop alive until Exit.
    /// </summary>
    public class SystemTrayForm : Form
    {
        private NotifyIcon trayIcon;
        private ContextMenuStrip trayMenu;

        public SystemTrayForm()
        {
            // Paths are relative to the current working directory; Image.FromFile throws if a file
            // is missing, and that exception escapes the constructor before the tray loop starts.
            var aboutIcon = Image.FromFile("./img/about.png");
            var exitIcon = Image.FromFile("./img/exit.png");
            var iconBitmap = Image.FromFile("./img/smart-card.png");

            trayMenu = new ContextMenuStrip();
            trayMenu.Items.Add(new ToolStripMenuItem("About", aboutIcon, OnAboutClicked));
            trayMenu.Items.Add(new ToolStripMenuItem("Exit", exitIcon, OnExitClicked));

            trayIcon = new NotifyIcon();
            trayIcon.Text = "Thai ID Card Reader App";
            trayIcon.Icon = new Icon("./img/smart-card.ico");
            trayIcon.ContextMenuStrip = trayMenu;
            trayIcon.Visible = true;

            // These settings alone do not keep Application.Run from showing the form, which is why
            // OnLoad hides it again.
            this.WindowState = FormWindowState.Minimized;
            this.ShowInTaskbar = false;
            this.Visible = false;
        }

        private void OnAboutClicked(object sender, EventArgs e)
        {
            var aboutForm = new AboutForm();
            // The statuses go to the About dialog while it is open, then back to the hidden form
            var statusForm = Program.mainForm;
            Program.mainForm = aboutForm;
            // ShowDialog blocks here until the dialog closes, so the swap back runs only
            // afterwards.
            aboutForm.ShowDialog();
            Program.mainForm = statusForm;
        }

        private void OnExitClicked(object sender, EventArgs e)
        {
            // Hidden before the loop ends so the icon does not linger in the notification area.
            trayIcon.Visible = false;
            // Ends this thread's loop alone: a message box open on another thread does not hold Exit
            Application.ExitThread();
        }

        protected override void OnLoad(EventArgs e)
        {
            // Runs when Application.Run first shows the form; hiding here keeps the window from
            // appearing.
            base.OnLoad(e);
            this.Hide();
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing the NotifyIcon removes it from the notification area.
            if (disposing) trayIcon?.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Status window showing the machine serial, the reader status and a free-text status line; its
    /// constructor probes the reader and the serial on its own, apart from Program.
    /// </summary>
    public class AboutForm : Form
    {
        private Label labelSerial;
        private TextBox textBoxSerial;
        private Label labelVersion;
        public Label labelStatus;
        private Label readerStatusLabel;
        private Button buttonOpenWebsite;
        private Button buttonClose;
        /// <summary>
        /// Static, so each new AboutForm replaces the one instance shared by all AboutForms; it is
        /// a different object from Program's reader.
        /// </summary>
        private static ThaiIDCard? idCard;

        public AboutForm()
        {
            this.Text = "ThaiIDCard";
            this.Size = new System.Drawing.Size(400, 200);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.StartPosition = FormStartPosition.CenterScreen;

            labelSerial = new Label();
            labelSerial.Text = "S/N:";
            labelSerial.Location = new System.Drawing.Point(20, 20);
            labelSerial.AutoSize = true;
            this.Controls.Add(labelSerial);

            textBoxSerial = new TextBox();
            // Filled here and again by UpdateHDDSerial at the end of the constructor with the same
            // query.
            textBoxSerial.Text = GetHddSerialNumber();
            textBoxSerial.Location = new System.Drawing.Point(100, 20);
            textBoxSerial.Width = 250;
            textBoxSerial.ReadOnly = true;
            this.Controls.Add(textBoxSerial);

            labelVersion = new Label();
            labelVersion.Text = "Version 1.02";
            labelVersion.Location = new System.Drawing.Point(20, 60);
            labelVersion.AutoSize = true;
            this.Controls.Add(labelVersion);

            readerStatusLabel = new Label();
            readerStatusLabel.Text = "";
            readerStatusLabel.Location = new System.Drawing.Point(20, 80);
            readerStatusLabel.AutoSize = true;
            this.Controls.Add(readerStatusLabel);

            labelStatus = new Label();
            labelStatus.Text = "";
            labelStatus.Location = new System.Drawing.Point(20, 100);
            labelStatus.AutoSize = true;
            // Width capped at 350 pixels with unlimited height, so long messages wrap onto more
            // lines.
            labelStatus.MaximumSize = new System.Drawing.Size(350, 0);
            this.Controls.Add(labelStatus);

            buttonOpenWebsite = new Button();
            buttonOpenWebsite.Text = "Open Website";
            buttonOpenWebsite.Location = new System.Drawing.Point(20, 120);
            buttonOpenWebsite.Click += (s, e) =>
            {
                // Opens the page in the default browser through the shell.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "https://www.vendor.example/smartcard.html",
                    UseShellExecute = true
                });
            };
            this.Controls.Add(buttonOpenWebsite);

            buttonClose = new Button();
            buttonClose.Text = "Close";
            buttonClose.Location = new System.Drawing.Point(250, 120);
            buttonClose.Click += (s, e) => this.Close();
            this.Controls.Add(buttonClose);

            // Runs on the constructing thread, so it writes the labels directly without Invoke.
            UpdateReaderStatus();
            UpdateHDDSerial();
        }

        /// <summary>
        /// Logs the same prefix as UpdateStatus but shows a message box instead of changing the
        /// label; Task.Run keeps the calling web request from waiting for the user to click OK.
        /// </summary>
        public void errorStatus(string message)
        {
            Console.WriteLine($"UpdateStatus called with message: {message}");

            Task.Run(() => MessageBox.Show($"UpdateStatus called with message: {message}"));
        }

        /// <summary>
        /// Callable from the web server thread: BeginInvoke queues the change to the thread owning
        /// the label and returns without waiting.
        /// </summary>
        public void UpdateStatus(string message)
        {
            Console.WriteLine($"UpdateStatus called with message: {message}");

            if (labelStatus.InvokeRequired)
            {
                labelStatus.BeginInvoke(new Action(() => labelStatus.Text = message));
            }
            else
            {
                labelStatus.Text = message;
            }
        }

        /// <summary>
        /// Creates a fresh card object and reports the first reader's name, or why none is
        /// available; a construction failure returns early so GetReaders is never called on null.
        /// </summary>
        private void UpdateReaderStatus()
        {
            // Initialize the card reader
            try
            {
                idCard = new ThaiIDCard();
            }
            catch (PCSCException ex)
            {
                idCard = null;
                this.readerStatusLabel.Text = $"Error: Smart Card Reader not initialized ::{ex.Message}";
                labelStatus.Text = $"Could not find any Smartcard reader::{ex.Message}";
                return;
            }
            catch (Exception ex)
            {
                idCard = null;
                this.readerStatusLabel.Text = $"An error occurred while initializing the card reader: {ex.Message}";
                labelStatus.Text = $"Could not find any Smartcard reader :{ex.Message}";
                return;
            }


            try
            {
                var readers = idCard.GetReaders();
                if (readers.Length > 0)
                {
                    this.readerStatusLabel.Text = $"Connected Smart Card Reader: {readers[0]}";
                    labelStatus.Text = "";
                }
                else
                {
                    this.readerStatusLabel.Text = "No Smart Card Reader connected";
                    labelStatus.Text = "Could not find any Smartcard reader";
                }
            }
            catch (PCSCException ex)
            {
                this.readerStatusLabel.Text = "Error: Smart Card Reader not found";
                labelStatus.Text = $"Could not find any Smartcard reader: {ex.Message}";
            }
            catch (Exception ex)
            {
                this.readerStatusLabel.Text = "Error: Unable to get reader status";
                labelStatus.Text = $"An error occurred while checking reader status: {ex.Message}";
            }
        }

        private void UpdateHDDSerial()
        {
            string serial = GetHddSerialNumber();
            textBoxSerial.Text = serial;
        }

        /// <summary>
        /// Same WMI query as Program.GetHDDSerial, but a failure yields the error text, which then
        /// appears in the serial box.
        /// </summary>
        private string GetHddSerialNumber()
        {
            try
            {
                using ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"C:\"");
                disk.Get();
                return disk["VolumeSerialNumber"].ToString();
            }
            catch (Exception ex)
            {
                return $"Error: {ex.Message}";
            }
        }
    }
}
