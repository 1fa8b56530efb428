/*
 * Maps a shared form entry to the Android view that draws it, for the app-specific entry types.
 * GetView tests the entry against each type in turn and builds the matching native view with the
 * current Forms context. The first check that matches wins, so a type derived from one tested
 * earlier would get the earlier type's view.
 */
using Android.Views;
using Common.Controls.Form;
using Common.Droid.Controls.FormEntries;
using Field.Controls.Form;
using Field.Droid.Controls.FormEntries;
using Xamarin.Forms;

namespace Field.Droid.Controls
{
    public class AppSpecificFormEntryResolver : IAppSpecificFormEntryResolver
    {
        public global::Android.Views.View GetView(FormEntry entry)
        {
            if (entry is RegistrationItemFormEntry)
            {
                return new RegistrationItemFormEntry_Android(Forms.Context, entry as RegistrationItemFormEntry);
            }
            else if (entry is TaskAttachmentEntry)
            {
                return new TaskAttachmentEntry_Android(Forms.Context, entry as TaskAttachmentEntry);
            }
            else if (entry is HelpTextViewEntry)
            {
                return new HelpTextViewEntry_Android(Forms.Context, entry as HelpTextViewEntry);
            }
            else if (entry is LatestTaskFormEntry)
            {
                return new LatestTaskFormEntry_Android(Forms.Context, entry as LatestTaskFormEntry);
            }
            else if (entry is SignatureEntry)
            {
                return new SignatureEntry_Android(Forms.Context, entry as SignatureEntry);
            }
            else if (entry is HeadingEntry)
            {
                return new HeadingEntry_Android(Forms.Context, entry as HeadingEntry);
            }
            else if (entry is UserProfileEntry)
            {
                return new UserProfileEntry_Android(Forms.Context, entry as UserProfileEntry);
            }

            // Any other entry type gets null, which tells the caller that this resolver has no
            // view for it.
            return null;
        }
    }
}
