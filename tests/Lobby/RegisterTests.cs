/*
 * Drives registration from the login panel through the register, add-bank and done panels.
 * AtRegister and AtAddBank build up that path step by step, and AddBank fills the bank form and
 * waits for the done panel, so each test starts at the panel it exercises. The checks cover the
 * phone and password rules with their error codes and highlighted fields, the bank form's required
 * fields, a taken phone number, entering the lobby with or without the deposit page, and the bank
 * list being requested once even across a logout.
 */
using System.Linq;
using Xunit;

namespace Tests.Lobby
{
    public class RegisterTests
    {
        /// <summary>
        /// The register panel opened from the login panel, with the given phone and passwords typed.
        /// </summary>
        static Harness AtRegister(string phone, string password, string confirm)
        {
            var app = LoginTests.AtLogin();
            app.Do("tap BTN_Register");
            app.Until(() => app.Shows("BTN_Next"), "the register panel");
            app.Do("type IF_PhoneNumber " + phone);
            app.Do("type IF_Password " + password);
            app.Do("type IF_ConfirmPassword " + confirm);
            return app;
        }

        /// <summary>
        /// On to the add-bank panel after the register checks pass.
        /// </summary>
        static Harness AtAddBank(string phone)
        {
            // The same valid password in both fields, so the register checks pass and only the
            // phone number varies.
            var app = AtRegister(phone, "abc12345", "abc12345");
            app.Do("tap BTN_Next");
            app.Until(() => app.Shows("DD_Banks"), "the add-bank panel");
            return app;
        }

        [Theory]
        [InlineData("BTN_Enter", false)]
        [InlineData("BTN_Deposit", true)]
        public void A_new_player_registers_and_enters_the_lobby(string button, bool deposit)
        {
            using (var app = AtAddBank("0891234567"))
            {
                AddBank(app, "0891234567");
                Assert.True(app.Shows("TXT_Password: รหัสผ่าน: abc12345"));
                app.Do("tap " + button);
                app.Until(() => app.Scene == "epic-webview-lobby", "the lobby scene");
                app.Until(() => app.Shows("webview shown: "), "the lobby page");
                // The deposit button adds "&ea=1&cid=2" to the lobby address; Enter does not.
                Assert.Equal(deposit, app.Shows("&ea=1&cid=2"));
            }
        }

        /// <summary>
        /// Picks a bank, fills the account and names, and continues to the done panel.
        /// </summary>
        static void AddBank(Harness app, string phone)
        {
            Assert.Equal("picked ธนาคารไทยพาณิชย์", app.Do("pick DD_Banks 2"));
            app.Do("type IF_AccountNumber 1234567890");
            app.Do("type IF_FirstName Somchai");
            app.Do("type IF_LastName Jaidee");
            app.Do("tap BTN_Continue");
            // The done panel shows the phone number as the username.
            app.Until(() => app.Shows("TXT_Username: ชื่อผู้ใช้: " + phone), "the done panel");
        }

        [Fact]
        public void A_second_player_registers_after_a_logout_from_the_cached_bank_list()
        {
            using (var app = AtAddBank("0891234567"))
            {
                AddBank(app, "0891234567");
                app.Do("tap BTN_Enter");
                app.Until(() => app.Logged("obvofen://gameReady"), "the lobby page");
                // The lobby page's logout command returns to the login scene, where a second
                // player registers.
                app.Do("page logout()");
                app.Until(() => app.Scene == "epic-login" && app.Shows("BTN_Register"), "the login scene");
                app.Do("tap BTN_Register");
                app.Until(() => app.Shows("BTN_Next"), "the register panel");
                app.Do("type IF_PhoneNumber 0891234568");
                app.Do("type IF_Password abc12345");
                app.Do("type IF_ConfirmPassword abc12345");
                app.Do("tap BTN_Next");
                app.Until(() => app.Shows("DD_Banks"), "the add-bank panel");
                AddBank(app, "0891234568");
                // One GetWithdrawalBank request for both registrations: the list fetched for the
                // first is reused.
                Assert.Equal(1, app.Logs.Count(l => l.Contains("Start request: GetWithdrawalBank")));
            }
        }

        /// <summary>
        /// Each row gives a phone, password and confirmation, the code the popup must show and the
        /// field to nudge: empty phone 911408, a 07 number 900403, empty password 911406, a
        /// seven-character password 8004, letters only 911407, empty confirmation 8002, a short
        /// confirmation 8004, a mismatch 8003.
        /// </summary>
        [Theory]
        [InlineData("", "", "", "911408", "Nudge_PhoneNumber")]
        [InlineData("0712345678", "abc12345", "abc12345", "900403", "Nudge_PhoneNumber")]
        [InlineData("0891234567", "", "", "911406", "Nudge_Password")]
        [InlineData("0891234567", "abc1234", "abc1234", "8004", "Nudge_Password")]
        [InlineData("0891234567", "abcdefgh", "abcdefgh", "911407", "Nudge_Password")]
        [InlineData("0891234567", "abc12345", "", "8002", "Nudge_ConfirmPassword")]
        [InlineData("0891234567", "abc12345", "abc1234", "8004", "Nudge_ConfirmPassword")]
        [InlineData("0891234567", "abc12345", "abc12346", "8003", "Nudge_ConfirmPassword")]
        public void A_bad_phone_or_password_shows_its_error_code_and_nudges_its_field(string phone, string password, string confirm, string code, string nudge)
        {
            using (var app = AtRegister(phone, password, confirm))
            {
                app.Do("tap BTN_Next");
                app.Until(() => app.Shows("txtErrorCode: " + code), "the error popup");
                string shown = Player.Program.Show();
                // Program.Show lists shown lines separated by newlines; exactly one may be a
                // nudge, so only one failing field is marked even when several are empty.
                Assert.Single(shown.Split('\n'), line => line.StartsWith("Nudge_"));
                Assert.Contains(nudge + ": [nudge]", shown);
                // A failed check never requests the bank list.
                Assert.False(app.Logged("Start request: GetWithdrawalBank"));
            }
        }

        [Fact]
        public void The_bank_list_is_fetched_once()
        {
            using (var app = AtAddBank("0891234567"))
            {
                app.Do("tap BTN_Back");
                // Back returns to the register panel with the phone still filled in.
                app.Until(() => app.Shows("IF_PhoneNumber: 0891234567") && !app.Shows("DD_Banks"), "the register panel");
                app.Do("tap BTN_Next");
                app.Until(() => app.Shows("DD_Banks"), "the add-bank panel again");
                Assert.Equal("picked ธนาคารกรุงเทพ", app.Do("pick DD_Banks 3"));
                Assert.Equal(1, app.Logs.Count(l => l.Contains("Start request: GetWithdrawalBank")));
            }
        }

        [Fact]
        public void Adding_a_bank_needs_a_bank_and_every_field()
        {
            using (var app = AtAddBank("0891234567"))
            {
                app.Do("type IF_FirstName Somchai");
                app.Do("tap BTN_Continue");
                // Continuing without a bank gives 8001 before the fields are checked.
                app.Until(() => app.Shows("txtErrorCode: 8001"), "the no-bank popup");
                app.Do("tap btnOkay");
                app.Do("pick DD_Banks 1");
                app.Do("tap BTN_Continue");
                Assert.True(app.Shows("Nudge_AccountNumber: [nudge]"));
                Assert.True(app.Shows("Nudge_LastName: [nudge]"));
                // The first name was typed, so only the empty account number and last name are
                // nudged.
                Assert.False(app.Shows("Nudge_FirstName"));
                app.Frames(10);
                // No Register request is sent while fields are missing.
                Assert.False(app.Logged("Start request: Register"));
            }
        }

        [Fact]
        public void A_taken_phone_number_is_refused()
        {
            // 0812345678 is a number the test server already has registered.
            using (var app = AtAddBank("0812345678"))
            {
                app.Do("pick DD_Banks 1");
                app.Do("type IF_AccountNumber 1234567890");
                app.Do("type IF_FirstName Somchai");
                app.Do("type IF_LastName Jaidee");
                app.Do("tap BTN_Continue");
                app.Until(() => app.Shows("txtErrorCode: 8005"), "the error popup");
                Assert.True(app.Shows("txtErrorTitle: เบอร์โทรศัพท์ถูกใช้แล้ว"));
                // The player stays on the add-bank panel after the refusal.
                Assert.True(app.Shows("DD_Banks"));
            }
        }
    }
}
