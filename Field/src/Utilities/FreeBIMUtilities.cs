/*
 * Exposes a fixed demo account: its email and an email-plus-token authorization string.
 */
using Xamarin.Forms;
using Field.Models;
using Common.Utilities;

namespace Field.Utilities
{
    static class FreeBIMUtilities
    {
        public static string DemoUserEmail => "demo.user@demo.example";
        public static string DemoUserAuth => "demo.user@demo.example:<DEMO_USER_AUTH_TOKEN>";
    }
}
