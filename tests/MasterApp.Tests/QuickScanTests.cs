/*
 * Each scan taps the navigation bar's Quick-Scan button, renders the code as a PNG with QrPng, and
 * passes the file to the phone's "scan" command; the test then checks the screen text that comes
 * back. The first test runs three scans in order on one phone that has a stored survey password.
 * Two more tests use the fixture's phone started as anna. The theory calls
 * DisplayHelper.parseQRCode directly and flattens its model into one string, or null when the code
 * is refused.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using MasterApp.Resources;
using SkiaSharp;
using Xunit;
using ZXing;
using ZXing.Common;

namespace MasterApp.Tests
{
    // Quick-Scan: the navigation bar's scanner, a QR code held in front of the camera, what it opens.
    [Collection("app statics")]
    public class QuickScanTests : IClassFixture<BackendFixture>
    {
        readonly BackendFixture backend;

        public QuickScanTests(BackendFixture backend)
        {
            this.backend = backend;
        }

        // Survey 105 is the admin's; others reach it by an app link (install=1) with its password.
        [Fact]
        public void A_scanned_code_opens_its_module_or_says_why_not()
        {
            string dir = Path.Combine(backend.Dir, "quickscan");
            var phone = new FormsHost.Phone();
            phone.Start(backend.Server.Url, dir);
            // The password is set before any scan, so the three scans below differ only in the
            // code's scheme and its install parameter.
            AppProperties.SurveyPassword = "pruefer-2024";

            string Scan(string code)
            {
                // The local Scan first checks that the scanner page opened. It writes every code
                // to the same code.png in dir, overwriting the previous one.
                Assert.StartsWith("== ZXingScannerPage ==", phone.Execute("tap " + AppResource.Quick_Scan));
                return phone.Execute("scan " + QrPng(code, Path.Combine(dir, "code.png")));
            }

            // Without install=1 the module is refused with the password message even though a
            // password is stored. Closing the page and answering OK clears the way for the next
            // scan.
            string refused = Scan("appconnect://module?sid=105&mid=5001");
            Assert.StartsWith("== SurvPage ==", refused);
            Assert.Contains("label: Das Passwort ist nicht korrekt", refused);
            phone.Execute("tap close.png");
            phone.Execute("answer " + AppResource.OK);

            // This code has install=1 but is an https link rather than appconnect, so the app
            // stays on MasterAppPage and alerts that the code is unknown.
            string other = Scan("https://example.org/module?sid=105&mid=5001&install=1");
            Assert.StartsWith("== MasterAppPage ==", other);
            Assert.Contains("alert: " + AppResource.Quick_Scan + " | " + AppResource.Err_QR_code_unknown, other);
            phone.Execute("answer " + AppResource.OK);

            string opened = Scan("appconnect://module?sid=105&mid=5001&install=1");
            Assert.StartsWith("== SurvPage ==", opened);
            Assert.Contains("label title: Prüferschulung", opened);
            Assert.Contains("label moduleTitle: Prüfablauf", opened);
        }

        /// <summary>
        /// Unlike the local Scan, this one does not check for the scanner page. It names each PNG
        /// with a fresh GUID in the backend dir, so tests sharing the fixture never overwrite each
        /// other's file.
        /// </summary>
        string Scan(FormsHost.Phone phone, string code)
        {
            phone.Execute("tap " + AppResource.Quick_Scan);
            return phone.Execute("scan " + QrPng(code, Path.Combine(backend.Dir, Guid.NewGuid().ToString("N") + ".png")));
        }

        [Fact]
        public void A_refused_code_after_an_opened_course_shows_the_password_message_without_the_old_title()
        {
            var phone = backend.StartPhoneAsAnna("refused-after-opened");
            Scan(phone, "appconnect://module?sid=101&mid=1001");
            phone.Execute("back");

            string refused = Scan(phone, "appconnect://module?sid=105&mid=5001");

            // Survey 101 was opened just before, so its title must not linger on the refused page.
            Assert.DoesNotContain("Grundkurs Elektrik", refused);
            Assert.Contains("label: Das Passwort ist nicht korrekt", refused);
        }

        [Fact]
        public void Back_from_a_course_opened_by_a_code_shows_the_users_courses()
        {
            var phone = backend.StartPhoneAsAnna("back-after-code");
            Scan(phone, "appconnect://module?sid=101&mid=1001");

            string list = phone.Execute("back");

            Assert.StartsWith("== SurveysPage ==", list);
            Assert.Contains("label: Grundkurs Elektrik", list);
        }

        [Theory]
        [InlineData("appconnect://module?sid=105&mid=5001&install=1&check_access=0", "105 5001 1 0")]
        [InlineData("appconnect://module?mid=1001&sid=101", "101 1001 0 1")]
        [InlineData("https://example.org/module?sid=101&mid=1001", null)]
        [InlineData("appconnect://module?sid=101", null)]
        [InlineData("appconnect://module?sid=101&mid=x", null)]
        [InlineData("no code", null)]
        public void A_code_gives_survey_module_install_and_access_check(string code, string? expected)
        {
            AppURLModel m = DisplayHelper.parseQRCode(code);

            // The result has the form "sid mid install check_access". The second row has neither
            // flag and yields "101 1001 0 1", so install defaults to 0 and check_access to 1. A
            // missing or non-numeric mid, an https scheme or plain text each yield null.
            Assert.Equal(expected, m == null ? null : m.sid + " " + m.mid + " " + m.install + " " + m.check_access);
        }

        // A PNG of the QR code, as any QR generator makes it.
        static string QrPng(string text, string path)
        {
            // The 200×200 pixel data from ZXing is copied byte for byte into a Bgra8888 bitmap of
            // the same width and height, then encoded as PNG.
            var writer = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 200, Height = 200 } };
            var pixels = writer.Write(text);
            using var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888));
            Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
            using var file = File.Create(path);
            bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            return path;
        }
    }
}
