/*
 * Shows a single non-cancelable progress dialog, found by the tag "MessagingCenter", whose text
 * comes from a static message id. Send records the id and redraws at once unless the caller is
 * paused; Update then reuses the shown dialog or creates and shows one, and id -1 dismisses it.
 * Because the id is static, the last requested state survives an activity pause and a later Update
 * can replay it.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace Tajpset
{
    /// <summary>
    /// 進捗ダイアログ表示クラス
    /// </summary>
    public sealed class MessagingCenter : DialogFragment
    {
        //
        // フィールド
        //
        private static int _messageId = -1;

        //
        // メソッド
        //
        private MessagingCenter() { }

        public static void Send(FragmentManager fm, int messageId, bool isPause)
        {
            _messageId = messageId;
            if (!isPause)
            {
                Update(fm);
            }
        }

        public static void Update(FragmentManager fm)
        {
            var update = true;
            if (fm.FindFragmentByTag("MessagingCenter") is not MessagingCenter dialog)
            {
                update = false;
                dialog = new MessagingCenter();
            }

            dialog.Arguments ??= new Bundle();

            // Ids 0–2 map to in-progress texts with the spinner visible, 3 and 4 to completed and
            // failed without it, and any other id to empty text. For example, id 3 yields the
            // completion text and hides the progress bar.
            var message = _messageId switch
            {
                0 => "インストール中...",
                1 => "アップデート中...",
                2 => "更新チェック中...",
                3 => "完了しました。",
                4 => "失敗しました。",
                _ => string.Empty
            };
            var progress = _messageId switch
            {
                0 => true,
                1 => true,
                2 => true,
                3 => false,
                4 => false,
                _ => false
            };


            if (_messageId == -1 && update)
            {
                dialog.Dismiss();
                return;
            }

            // -1 with no dialog shown leaves nothing to dismiss or show.
            if (_messageId == -1)
            {
                return;
            }

            // For a newly created fragment Dialog is still null here, so the bar keeps its layout
            // state until a later Update on the shown dialog.
            var progressBar = dialog.Dialog?.FindViewById<ProgressBar>(Resource.Id.progressBar);
            if (progressBar != null)
            {
                progressBar.Visibility = progress ? ViewStates.Visible : ViewStates.Invisible;
            }

            if (update)
            {
                var messageView = dialog.Dialog?.FindViewById<TextView>(Resource.Id.messageView);
                if (messageView != null)
                {
                    messageView.Text = message;
                }
            }
            else
            {
                // A new dialog gets its text through Arguments, read back in OnCreateDialog;
                // ShowNow commits at once so the next Update finds it by tag.
                dialog.Arguments = new Bundle();
                dialog.Arguments.PutString("message", message);
                dialog.ShowNow(fm, "MessagingCenter");
            }
        }

        public override Dialog OnCreateDialog(Bundle? savedInstanceState)
        {
            var message = Arguments?.GetString("message") ?? string.Empty;

            var builder = new AlertDialog.Builder(Activity);
            var view = Activity?.LayoutInflater?.Inflate(Resource.Layout.fragment_messagingcenter, null);
            var messageView = view?.FindViewById<TextView>(Resource.Id.messageView);
            if (messageView != null)
            {
                messageView.Text = message;
            }

            // Not cancelable and not closed by outside taps, so only a -1 message can remove it; the
            // fragment's own flag is applied to the dialog after this, so it is cleared too.
            Cancelable = false;
            builder.SetCancelable(false);
            builder.SetView(view);
            var maindialog = builder.Create() ??
                             new Dialog(Application.Context);
            maindialog.SetCanceledOnTouchOutside(false);
            return maindialog;
        }

    }
}
