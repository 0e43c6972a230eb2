/*
 * UI tests drive the running player through login, password resend, product choice, registration,
 * payment and step navigation, acting as a user who types into and clicks named elements and as
 * the page through script calls. Each test starts a fresh Program and then polls with WaitFor,
 * since the player reaches its backend asynchronously, passing the screen dump as the failure
 * message. Assertions check both what is shown and what the test backend recorded, such as the
 * body posted to a path, and read the signed-in user from User.Global. Two helpers build the usual
 * starting points, and StepIs reads which roadmap step is ticked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Obnoria.Converters;
using Obnoria.Data;
using Obnoria.Model;
using SELDENOR.View;
using Silverlight.Hosting;
using TestSupport;
using Xunit;
using PlaybackState = Microsoft.SilverlightMediaFramework.Player.PlaybackState;

namespace SELDENOR.Tests
{
    /// <summary>A13–A19: the access flow in the running player: login, resend password, products, registration, payment, navigation.</summary>
    public class AccessTests
    {
        /// <summary>The program, with ola signed in by page script, playing the asset that needs a subscription.</summary>
        static Program PlayingTheSubscriptionAsset(string referrer = "")
        {
            // The script calls below are made only after the player has reported PlayerLoaded and
            // Settings.Global is set.
            var program = Program.SignedOut();
            Assert.True(program.WaitForCall("PlayerLoaded"), program.Calls);
            Assert.True(program.Host.WaitFor(() => Settings.Global != null));
            // Default settings are rebuilt on the UI thread with the given referrer, which the
            // payment test later sees posted as referrer=kampanje.
            program.Host.Ui(() => SELDENOR.Player.Model.Settings.GetDefault(referrer));
            program.Script("Login", "ola", "nordmann1", false);
            Assert.True(program.Host.WaitFor(() => User.Global != null));
            // Asset 1003 needs a subscription, so playing it leads to the product step; the helper
            // returns once the expected product name shows.
            program.Script("Play", 1003);
            Assert.True(program.Host.WaitFor(() => program.Shows("Obnoria Gull")), program.Host.Screen());
            return program;
        }

        /// <summary>The program with nobody signed in, showing the login page script's AuthenticateUser asked for; updates gets each UserAuthenticationUpdated.</summary>
        static Program LoginAskedByPageScript(List<string> updates)
        {
            var program = Program.SignedOut();
            Assert.True(program.WaitForCall("PlayerLoaded"), program.Calls);
            Assert.True(program.Host.WaitFor(() => Settings.Global != null));
            // The handler is attached on the UI thread before AuthenticateUser is called, so
            // updates raised by the login that follows reach the list.
            program.Host.Ui(() => program.Player.UserAuthenticationUpdated += (s, e) => updates.Add(e.Message));
            program.Script("AuthenticateUser");
            Assert.True(program.Host.WaitFor(() => program.Shows("LoginButton")), program.Host.Screen());
            return program;
        }

        static bool StepIs(Program program, string step)
        {
            // Each roadmap step is a CheckBox named for its step, and it counts as current only
            // when IsChecked is true, not null.
            return program.Host.Ui(() => ((CheckBox)program.Host.Find(step)).IsChecked == true);
        }

        [Fact]
        public void PlayingAnAssetThatNeedsLoginShowsTheLoginWhichChecksAndResumesPlayback()
        {
            // Asset 1002 needs a signed-in user, so with autoPlay the player shows the full-size
            // login instead of playing.
            var program = Program.SignedOut("assetId=1002", "autoPlay=true");

            Assert.True(program.Host.WaitFor(() => program.Shows("LoginButton")), program.Host.Screen());
            Assert.False(program.Shows("LoginButtonMini"));
            Assert.Equal("Fotball: Nord - Sør", program.Shown("ProgramTitle"));
            var root = program.Host.Ui(() => (Panel)program.Host.Find("TemplateRoot"));
            // The access view must sit one index below Backstage among the template root's
            // children, so it is drawn just beneath it.
            Assert.True(program.Host.Ui(() => root.Children.IndexOf(root.Children.OfType<AccessView>().Single()) == root.Children.IndexOf((UIElement)program.Host.Find("Backstage")) - 1));
            // Empty fields are reported before any request: both empty, then the password alone,
            // then the name alone, each with its own message.
            program.Host.Click("Logg inn");
            Assert.Equal("Du må fylle ut brukernavn og passord", program.Shown("ErrorMessage"));
            program.Host.Type("LoginNameBox", "ola");
            program.Host.Click("Logg inn");
            Assert.Equal("Du må fylle ut passord", program.Shown("ErrorMessage"));
            program.Host.Type("LoginNameBox", "");
            program.Host.Type("PasswordElement", "feil");
            program.Host.Click("Logg inn");
            Assert.Equal("Du må fylle ut brukernavn", program.Shown("ErrorMessage"));
            program.Host.Type("LoginNameBox", "ola");
            program.Host.Click("Logg inn");
            // With both fields filled the request goes to the server, whose wrong-credentials text
            // is shown as returned, hence the wait.
            Assert.True(program.Host.WaitFor(() => program.Shown("ErrorMessage") == "Wrong username or password."), program.Host.Screen());

            program.Host.Type("PasswordElement", "nordmann1");
            program.Host.Click("Logg inn");
            // A correct login hides the login view and resumes the asset that asked for it.
            Assert.True(program.Host.WaitFor(() => program.State == PlaybackState.Playing && !program.Shows("LoginButton")), program.Host.Screen());
            Assert.Equal("ola", User.Global.Username);
        }

        [Fact]
        public void TheLoginShownAgainHasItsPasswordClearedAsWellAsItsName()
        {
            var program = Program.SignedOut("assetId=1002", "autoPlay=true");
            Assert.True(program.Host.WaitFor(() => program.Shows("LoginButton")), program.Host.Screen());
            program.Host.Type("LoginNameBox", "ola");
            program.Host.Type("PasswordElement", "feil");

            // Playing the same asset again shows the login anew; the wait checks that the name box
            // is emptied, and the next line that the password is too.
            program.Script("Play", 1002);
            Assert.True(program.Host.WaitFor(() => program.Shows("LoginButton") && ((TextBox)program.Host.Find("LoginNameBox")).Text == ""), program.Host.Screen());
            Assert.Equal("", program.Host.Ui(() => Screen.Descendants(program.Host.Find("LoginPasswordBox")).OfType<PasswordBox>().Single().Password));
        }

        [Fact]
        public void AtASmallSizeTheLoginShowsItsMiniPanelWhichLogsInAndPlays()
        {
            // At 480 by 270 the login uses its mini panel instead of the full one, with its dialog
            // scaled 1.5 times horizontally.
            var program = Program.SignedOutAt(new Size(480, 270), "assetId=1002", "autoPlay=true");

            Assert.True(program.Host.WaitFor(() => program.Shows("LoginButtonMini")), program.Host.Screen());
            Assert.False(program.Shows("LoginButton"));
            var accessView = program.Host.Ui(() => ((Panel)program.Host.Find("TemplateRoot")).Children.OfType<AccessView>().Single());
            Assert.Equal(1.5, program.Host.Ui(() => ((System.Windows.Media.ScaleTransform)accessView.FindName("PwdDialogScale")).ScaleX));
            program.Host.Type("LoginNameBoxMini", "ola");
            program.Host.Type("LoginPasswordBoxMini", "nordmann1");
            program.Host.Click("LoginButtonMini");
            Assert.True(program.Host.WaitFor(() => program.State == PlaybackState.Playing && !program.Shows("LoginButtonMini")), program.Host.Screen());
            Assert.Equal("ola", User.Global.Username);
        }

        [Fact]
        public void ResendPasswordChecksTheAddressPostsItAndShowsTheReceipt()
        {
            var program = Program.SignedOut("assetId=1002", "autoPlay=true");
            Assert.True(program.Host.WaitFor(() => program.Shows("LoginButton")), program.Host.Screen());

            // The first address is refused with a message; the second is shown on the receipt and
            // posted URL-encoded, the at sign becoming %40.
            program.Host.Click("Glemt passord?");
            program.Host.Type("EmailAddressBox", "ola@example");
            program.Host.Click("SendPasswordButton");
            Assert.Equal("Ikke en gyldig e-postadresse", program.Shown("EmailAddressError"));
            program.Host.Type("EmailAddressBox", "ola@example.com");
            program.Host.Click("SendPasswordButton");
            Assert.Equal("ola@example.com", program.Shown("ReceiptEmailAddress"));
            Assert.False(program.Shows("SendPasswordButton"));
            // The receipt is asserted without waiting, while the recorded post is polled for.
            Assert.True(program.Host.WaitFor(() => Backend.Server.RecordsFor("/obnoria/resendPassword.do").Any(r => r.Body == "email=ola%40example.com")));
        }

        [Fact]
        public void AnAssetThatNeedsASubscriptionShowsTheGroupsAndTheChosenProductsPricePeriodAndNotes()
        {
            var program = PlayingTheSubscriptionAsset();

            Assert.True(program.Shows("Obnoria Sport"));
            // The first child of ProductSetupGrid holds the programme's title.
            Assert.Equal("Sport i kveld", program.Host.Ui(() => ((TextBlock)((Panel)program.Host.Find("ProductSetupGrid")).Children[0]).Text));
            Assert.True(StepIs(program, "SubscriptionButton"));
            // Choosing the product shows a monthly price of 199, trailing space included, and
            // keeps the lock-in note hidden.
            program.Host.Click("SelectButton");
            Assert.Equal("Obnoria Gull", program.Shown("SelectedProductName"));
            Assert.Equal("kr 199,– ", program.Shown("Price"));
            Assert.Equal("måned", program.Shown("Period"));
            Assert.False(program.Shows("LockInNote"));
            // PerformClick is not public on ButtonBase, so reflection calls it to click the second
            // locking option as a user would.
            program.Host.Ui(() => typeof(ButtonBase).GetMethod("PerformClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Screen.Descendants(program.Host.Find("ProductLockingOptions")).OfType<RadioButton>().ElementAt(1), null)); // both periods read "måned"
            // The locked option costs 179 a month, and its total of 2148 is 179 times 12; the
            // subscription note now shows.
            Assert.Equal("kr 179,– ", program.Shown("Price"));
            Assert.Equal("kr 2148,– ", program.Shown("TotalPrice"));
            Assert.True(program.Shows("SubscriptionNote"));
        }

        [Fact]
        public void APurchaseFilteredToAGroupWithoutProductsOrToNoGroupStaysOnTheProductStep()
        {
            var program = PlayingTheSubscriptionAsset();
            var errors = new List<Exception>();
            // Exceptions reaching the application's UnhandledException are collected, so the last
            // assertion shows neither filter crashed the view.
            program.Host.Ui(() => program.Host.Application.UnhandledException += (s, e) => errors.Add(e.ExceptionObject));
            var access = program.Host.Ui(() => Screen.Descendants((FrameworkElement)program.Host.Root).OfType<AccessView>().Single().ModelView);

            // The group stays on screen, but the product shown from the first setup is gone.
            program.Host.Ui(() => access.InitPurchase(access.CurrentPlayback, 2, 999)); // Obnoria Sport has no product 999
            Assert.True(program.Host.WaitFor(() => access.ProductSetup != null && program.Shows("Obnoria Sport")), program.Host.Screen());
            Assert.False(program.Shows("Obnoria Gull"));
            // An unknown group leaves the product step open with no group shown.
            program.Host.Ui(() => access.InitPurchase(access.CurrentPlayback, 99, -1)); // no group 99
            Assert.True(program.Host.WaitFor(() => access.ProductSetup != null && !program.Shows("Obnoria Sport")), program.Host.Screen());
            Assert.True(StepIs(program, "SubscriptionButton"));
            Assert.Empty(errors);
        }

        [Fact]
        public void ANewUserFillsTheRegistrationFormFieldByFieldThenGoesOnToPayment()
        {
            var program = Program.SignedOut("assetId=1002", "autoPlay=true");
            Assert.True(program.Host.WaitFor(() => program.Shows("LoginButton")), program.Host.Screen());
            // From the login, Ny bruker opens the products; choosing one moves the roadmap to
            // registration.
            program.Host.Click("Ny bruker");
            Assert.True(program.Host.WaitFor(() => program.Shows("Obnoria Gull")), program.Host.Screen());
            program.Host.Click("SelectButton");
            Assert.True(StepIs(program, "RegistrationButton"));

            // Each pair is the message expected when Next is pressed and the edit that clears it;
            // the edits are ordered to lead to the next message, including a confirmation that
            // does not match and an address later rejected as invalid.
            var steps = new List<Tuple<string, Action>>
            {
                Tuple.Create("Du må fylle ut fornavn", (Action)(() => program.Host.Type("FirstNameBox", "Per"))),
                Tuple.Create("Du må fylle ut etternavn", (Action)(() => program.Host.Type("LastNameBox", "Hansen"))),
                Tuple.Create("Du må fylle ut e-postadresse", (Action)(() => program.Host.Type("EmailAddressBox", "per@example"))),
                Tuple.Create("Du må fylle ut mobilnummer", (Action)(() => program.Host.Type("MobileNumberBox", "90000003"))),
                Tuple.Create("Du må fylle ut brukernavn", (Action)(() => program.Host.Type("LoginNameBox", "per"))),
                Tuple.Create("Du må fylle ut passord", (Action)(() => program.Host.Type("PasswordBox", "hemmelig"))),
                Tuple.Create("Du må gjenta passord", (Action)(() => program.Host.Type("ConfirmPasswordBox", "hemmelig!"))),
                Tuple.Create("Passordene er ikke like", (Action)(() => program.Host.Type("ConfirmPasswordBox", "hemmelig"))),
                Tuple.Create("Ugyldig e-postadresse", (Action)(() => program.Host.Type("EmailAddressBox", "per@example.com"))),
                Tuple.Create("Du må oppgi kjønn", (Action)(() => program.Host.Select("Gender", "Mann"))),
                Tuple.Create("Du må oppgi fødselsdato", (Action)(() => program.Host.Type("BirthdateBox", "010190"))),
                Tuple.Create("Du må oppgi postnummer", (Action)(() => program.Host.Type("ZipBox", "0150"))),
                Tuple.Create("Brukervilkårene må leses og aksepteres før registrering", (Action)(() => program.Host.Click("AcceptEULACheck"))),
            };
            // Next is pressed before each edit, so the loop shows the form reports one problem at
            // a time in this fixed order.
            foreach (var step in steps)
            {
                program.Host.Click("Next");
                Assert.Equal(step.Item1, program.Shown("ErrorMessage"));
                step.Item2();
            }
            // With every field valid, Next registers the user, who is then signed in on the
            // server, and moves on to payment.
            program.Host.Click("Next");

            Assert.True(program.Host.WaitFor(() => StepIs(program, "PaymentButton")), program.Host.Screen());
            Assert.True(program.Shows("CreditCardNumberBox"));
            Assert.Equal("per", Backend.Server.State.SignedIn.Username);
            // Mann is posted as gender=2, while the free registration below posts Kvinne as
            // gender=1.
            Assert.Contains("&gender=2&", Backend.Server.RecordsFor("/webtv/obnoria/sl/register.do").Last().Body);
        }

        [Fact]
        public void EachPaymentKindPostsItsFormAndShowsTheBillingRefusal()
        {
            var program = PlayingTheSubscriptionAsset("kampanje");
            program.Host.Click("SelectButton");

            // The card form posts card fields first, then group 3, product 31, provider 311,
            // programme 1003 and the referrer; the backend refuses every kind, so each ends on the
            // refusal message.
            program.Host.Type("CreditCardNumberBox", "4925000000000004");
            program.Host.Type("CreditCardExpiryMonthBox", "12");
            program.Host.Type("CreditCardExpiryYearBox", "29");
            program.Host.Type("CreditCardCvcBox", "123");
            program.Host.Click("Betal");
            Assert.True(program.Host.WaitFor(() => program.Shows("The payment was not accepted.")), program.Host.Screen());
            Assert.StartsWith("cardNumber=4925000000000004&cardExpireMonth=12&cardExpireYear=29&cardCVC=123&productGroupId=3&productId=31&productProviderId=311&progId=1003&referrer=kampanje&",
                Backend.Server.RecordsFor("/webtv/obnoria/sl/payment.do").Last().Body);

            // The partner kind posts provider 312, with its login name and PIN sent as
            // externalUserId and pin, to a different path.
            program.Host.Click("NextGenTel");
            program.Host.Type("PartnerLoginNameBox", "ola");
            program.Host.Type("PartnerPasswordBox", "1234");
            program.Host.Click("Betal");
            Assert.True(program.Host.WaitFor(() => program.Shows("The payment was not accepted.")), program.Host.Screen());
            Assert.Contains("&productProviderId=312&progId=1003&referrer=kampanje&externalUserId=ola&pin=1234&", Backend.Server.RecordsFor("/webtv/obnoria/sl/showPaymentDetails.do").Last().Body);

            // The invoice kind first puts the mobile number in the query string with provider 313
            // and an empty voucher code, then posts the PIN with that number as externalUserId.
            program.Host.Click("Klarna faktura");
            program.Host.Type("KlarnaMobilenumber", "90000001");
            program.Host.Click("Send PIN");
            Assert.True(program.Host.WaitFor(() => program.Shows("The payment was not accepted.")), program.Host.Screen());
            Assert.EndsWith("&productProviderId=313&progId=1003&referrer=kampanje&mobilenumber=90000001&voucherCode=", Backend.Server.RecordsFor("/webtv/obnoria/sl/payment.do").Last().Query);
            program.Host.Type("KlarnaPin", "4711");
            program.Host.Click("Betal");
            Assert.True(program.Host.WaitFor(() => program.Shows("The payment was not accepted.")), program.Host.Screen());
            Assert.StartsWith("externalUserId=90000001&pin=4711&", Backend.Server.RecordsFor("/webtv/obnoria/sl/klarnaPayment.do").Last().Body);

            // After going back, the voucher form posts showVoucher=true and the code twice, as
            // voucherCode and as code.
            program.Host.Click("BackButton");
            program.Host.Click("Bruk gavekort");
            program.Host.Type("VoucherCode", "GAVE-1");
            program.Host.Click("Betal");
            Assert.True(program.Host.WaitFor(() => program.Shows("The payment was not accepted.")), program.Host.Screen());
            Assert.StartsWith("showVoucher=true&voucherCode=GAVE-1&code=GAVE-1&", Backend.Server.RecordsFor("/webtv/obnoria/sl/payment.do").Last().Body);
        }

        [Fact]
        public void APaidUsersPaymentShowsTheReceiptAndWatchResumesPlayback()
        {
            var program = PlayingTheSubscriptionAsset();
            program.Host.Click("SelectButton");
            // The paid state is set only around this purchase, and finally restores it so later
            // tests against the same backend see an unpaid user.
            Backend.Server.State.SetPaid("ola");
            try
            {
                program.Host.Type("CreditCardNumberBox", "4925000000000004");
                program.Host.Click("Betal");
                Assert.True(program.Host.WaitFor(() => program.Shows("Takk for kjøpet!")), program.Host.Screen());
                Assert.True(StepIs(program, "CompletedButton"));
                // The completed step shows the bought programme's title, and Se nå starts it
                // playing.
                Assert.Equal("Sport i kveld", program.Shown("ProgramTitle"));

                program.Host.Click("Se nå");
                Assert.True(program.Host.WaitFor(() => program.State == PlaybackState.Playing && !program.Shows("Takk for kjøpet!")), program.Host.Screen());
            }
            finally
            {
                Backend.Server.State.SetPaid("ola", false);
            }
        }

        [Fact]
        public void TheRoadmapFollowsTheStepsAndBackAndCloseWork()
        {
            var program = Program.SignedOut("assetId=1002", "autoPlay=true");
            Assert.True(program.Host.WaitFor(() => program.Shows("LoginButton")), program.Host.Screen());
            // The roadmap starts on the welcome step, and moving on unchecks the step left behind.
            Assert.True(StepIs(program, "WelcomeButton"));

            program.Host.Click("Ny bruker");
            Assert.True(program.Host.WaitFor(() => program.Shows("Obnoria Gull")), program.Host.Screen());
            Assert.True(StepIs(program, "SubscriptionButton"));
            program.Host.Click("SelectButton");
            Assert.True(StepIs(program, "RegistrationButton") && !StepIs(program, "SubscriptionButton"));
            // BackButton returns to the product step with the product list still shown.
            program.Host.Click("BackButton");
            Assert.True(StepIs(program, "SubscriptionButton"));
            Assert.True(program.Shows("Obnoria Gull"));

            // CloseButton hides both the products and the roadmap.
            program.Host.Click("CloseButton");
            Assert.False(program.Shows("Obnoria Gull"));
            Assert.False(program.Shows("Roadmap"));
        }

        [Fact]
        public void AuthenticateUserWithNobodySignedInShowsTheLoginAndThenRaisesLoggedIn()
        {
            var updates = new List<string>();
            var program = LoginAskedByPageScript(updates);

            program.Host.Type("LoginNameBox", "kari");
            program.Host.Type("PasswordElement", "nordmann2");
            program.Host.Click("Logg inn");

            // The login is awaited as the LOGGED_IN message gathered by the helper, with all
            // messages joined as the failure text.
            Assert.True(program.Host.WaitFor(() => updates.Contains("LOGGED_IN")), string.Join(",", updates));
            Assert.Equal("kari", User.Global.Username);
            Assert.False(program.Shows("LoginButton"));
        }

        [Fact]
        public void ANewUserWithoutAProgrammeRegistersForFreeAndIsLoggedIn()
        {
            var updates = new List<string>();
            var program = LoginAskedByPageScript(updates);

            program.Host.Click("Ny bruker");
            // With no programme asked for, Ny bruker goes straight to registration with no product
            // options.
            Assert.True(StepIs(program, "RegistrationButton"));
            Assert.False(program.Shows("ProductOptions"));
            program.Host.Type("FirstNameBox", "Liv");
            program.Host.Type("LastNameBox", "Berg");
            program.Host.Type("EmailAddressBox", "liv@example.com");
            program.Host.Type("MobileNumberBox", "90000004");
            program.Host.Type("LoginNameBox", "liv");
            program.Host.Type("PasswordBox", "hemmelig");
            program.Host.Type("ConfirmPasswordBox", "hemmelig");
            program.Host.Select("Gender", "Kvinne");
            program.Host.Type("BirthdateBox", "020292");
            program.Host.Type("ZipBox", "5003");
            program.Host.Click("AcceptEULACheck");
            // A complete form registers, signs in and closes the roadmap.
            program.Host.Click("Next");

            Assert.True(program.Host.WaitFor(() => updates.Contains("LOGGED_IN")), string.Join(",", updates));
            Assert.False(program.Shows("Roadmap"));
            Assert.Equal("liv", User.Global.Username);
            Assert.Contains("&gender=1&", Backend.Server.RecordsFor("/webtv/obnoria/sl/register.do").Last().Body);
        }

        [Fact]
        public void AnUpgradesAddedTimeReadsInHoursAndMinutes()
        {
            var pretty = new TimespanToPrettyStringConverter();

            // One hour and one minute reads with each unit in its singular form.
            Assert.Equal("1 time og 1 minutt", pretty.Convert(new TimeSpan(1, 1, 0), typeof(string), null, CultureInfo.InvariantCulture));
        }
    }
}
