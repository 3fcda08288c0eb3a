/*
 * Holds the window-message numbers that the forms use for user notifications, from 3000 upward,
 * plus the standard Windows WM_QUERYENDSESSION code.
 */
namespace DshApp
{
	public class wm_msg
	{
		//ユーザー通知メッセージ
		public const int WM_pass_info = 3000;	//奇数通知メッセージ
		public const int WM_log = 3001;			//ログ画面更新
		public const int WM_log_msg = 3002;		//ログ画面メッセージ更新
		public const int WM_logMain = 3004;		//ログ画面「内容」タブ更新
		public const int WM_trace_log = 3005;	//ログ画面「trace」タブ更新
		public const int WM_hsms_state = 3006;	//HSMSﾎﾟｰﾄStatus表示
		public const int WM_comm_state = 3007;	//ｺﾏﾝﾄﾞ状態更新

		public const int WM_QUERYENDSESSION = 0x0011;//WIN終了、ログオフ要求
	}
}
