/*
 * Drives the app's web server and forms in-process. One test starts the server from
 * Program.CreateWebApplication on a background thread and checks the /json answers a cross-origin
 * page gets, first with Program's idCard cleared and then with a ThaiIDCard set. Another reads the
 * texts of a new AboutForm. The last opens a message box through errorStatus, then runs
 * SystemTrayForm's message loop on an STA thread and clicks Exit. The tests share Program's static
 * fields and Application.OpenForms, whose count before and after a call shows whether a message
 * box opened.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ThaiNationalIDCard;
using Xunit;

namespace ThaiIDCardReaderApp.Tests
{
    // Needs a display (Xvfb) and pcscd with vsmartcard-vpcd, as .ci/run starts them.
    public class ProgramTests
    {
        private const string Url = "http://localhost:8082";

        // Asks /json from a web page of another origin, once the server answers.
        private static async Task<(int, string, bool)> GetJson(HttpClient client)
        {
            // Connection failures while the server starts are retried every 200 ms; attempts 0 to
            // 49 are caught, so the 51st failure, after about 10 seconds, escapes and fails the
            // test.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, Url + "/json");
                    request.Headers.Add("Origin", "http://other.example");
                    var response = await client.SendAsync(request);
                    // The tuple holds the status code, the body and whether an
                    // Access-Control-Allow-Origin header came back; both checks expect no such
                    // header for the other origin.
                    return ((int)response.StatusCode, await response.Content.ReadAsStringAsync(), response.Headers.Contains("Access-Control-Allow-Origin"));
                }
                catch (HttpRequestException) when (attempt < 50)
                {
                    await Task.Delay(200);
                }
            }
        }

        // Waits until more forms, such as a message box, are open than before.
        private static bool MoreFormsOpen(int before) => SpinWait.SpinUntil(() => Application.OpenForms.Count > before, TimeSpan.FromSeconds(10));

        [Fact]
        public async Task Json_AnswersReaderNotInitialized_ThenLicenceRefusalWithReaderOpened()
        {
            WindowsFormsSynchronizationContext.AutoInstall = false; // else the form's context, with no message loop, takes the awaits' continuations
            Program.mainForm = new AboutForm();
            // idCard is a private static field of Program, so it is reached by reflection;
            // clearing it makes the first request answer 500 with "Smart Card Reader not
            // initialized.".
            var idCard = typeof(Program).GetField("idCard", BindingFlags.NonPublic | BindingFlags.Static)!;
            idCard.SetValue(null, null);
            var app = Program.CreateWebApplication();
            // Run blocks on the host, so it gets its own background thread that does not keep the
            // test process alive; StopAsync at the end stops the host.
            new Thread(() => app.Run(Url)) { IsBackground = true }.Start();
            // GetJson retries only connection failures, so a request that hangs fails with this
            // 60-second timeout instead of being retried.
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

            Assert.Equal((500, "Smart Card Reader not initialized.", false), await GetJson(client));

            // The refusal shows its message box, which does not hold the response open.
            idCard.SetValue(null, new ThaiIDCard());
            // The count is taken before the request so that a message box opened while answering
            // it is counted.
            var before = Application.OpenForms.Count;
            Assert.Equal((403, "101:Please register Serial_no on www.vendor.example", false), await GetJson(client));
            // The box may appear after the response has arrived, so this polls for up to 10
            // seconds rather than checking once.
            Assert.True(MoreFormsOpen(before));
            await app.StopAsync();
        }

        [Fact]
        public void AboutForm_ShowsSerialVersionAndReader()
        {
            // Only the form's direct child controls are read; texts of nested controls are not
            // included.
            var texts = new AboutForm().Controls.Cast<Control>().Select(control => control.Text).ToList();

            Assert.Contains(texts, text => System.Text.RegularExpressions.Regex.IsMatch(text, "^[0-9A-F]{8}$"));
            Assert.Contains("Version 1.02", texts);
            // StartsWith leaves room for whatever follows the reader name that pcscd reports for
            // vsmartcard-vpcd.
            Assert.Contains(texts, text => text.StartsWith("Connected Smart Card Reader: Virtual PCD"));
        }

        [Fact]
        public void Tray_ExitMenuItemEndsTheLoop()
        {
            // Even with the licence refusal's message box still open
            var before = Application.OpenForms.Count;
            // The test then expects a further open form, the message box, and it is still open
            // when the tray loop starts.
            new AboutForm().errorStatus("Error: Please register Serial_no on www.vendor.example");
            Assert.True(MoreFormsOpen(before));

            // The tray runs its own message loop on a separate thread; if clicking Exit does not
            // end Application.Run, Join times out after 30 seconds and the test fails.
            var loop = new Thread(() =>
            {
                var tray = new SystemTrayForm();
                // trayMenu is a private instance field, so it is read by reflection.
                var menu = (ContextMenuStrip)typeof(SystemTrayForm).GetField("trayMenu", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(tray)!;
                // Clicking from Load means the click happens inside the running loop; Single fails
                // unless exactly one menu item has the text Exit.
                tray.Load += (sender, e) => menu.Items.Cast<ToolStripItem>().Single(item => item.Text == "Exit").PerformClick();
                Application.Run(tray);
            });
            // The Windows Forms message loop needs an STA thread, as Main's STAThread attribute
            // gives the app.
            loop.SetApartmentState(ApartmentState.STA);
            loop.Start();

            Assert.True(loop.Join(TimeSpan.FromSeconds(30)));
        }
    }
}
