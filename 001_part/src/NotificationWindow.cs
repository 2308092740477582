/*
 * Fetches a notification's content from ServerGateway and, when it is not null, shows it in a
 * modal window together with its type, pin badge, title and formatted date. Before display, layui
 * class attributes are stripped from the content. If that step throws, an error box with the
 * HTML-encoded content is shown instead.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AlnoVio.Crypto.Shared;
using RPSoft.Utils;

namespace BackEnd;

public sealed partial class NotificationWindow : Avalonia.Controls.Window
{
	public NotificationWindow()
	{
		InitializeComponent(true);
		KeyDown += OnKeyDown;
		// This window does not listen for language changes, so the badge text stays in the
		// language in effect when the window was created.
		PinnedBadgeText.Text = LocalizeHelper.GetText("Đã ghim", "Pinned");
	}

	/// <summary>
	/// Closes the window on Escape.
	/// </summary>
	private void OnKeyDown(object? sender, Avalonia.Input.KeyEventArgs e)
	{
		if (e.Key == Avalonia.Input.Key.Escape) Close();
	}

	public static async Task ShowNotification(Avalonia.Controls.Window owner, Notification notification)
	{
		// A null result means no window is created and the task simply completes.
		string content = await ServerGateway.GetNotificationContentAsync(notification.NtfId);
		if (content != null)
		{
			NotificationWindow window = new NotificationWindow();
			window.TitleBar.Title = LocalizeHelper.GetText("查看通知消息", "View notification message");
			window.TypeLabel.Text = notification.TypeCode;
			// Only the value 1 shows the badge, and every other value hides it.
			window.PinnedBadge.IsVisible = notification.IsPinToTop == 1;
			window.TitleLabel.Text = notification.Title;
			window.DateLabel.Text = PackageUpdater.FormatDate(notification.CreatedDate);
			try
			{
				// The match ignores case and covers only double-quoted values, so `<div
				// class="layui-card">` becomes `<div >`.
				window.ContentPanel.Text = Regex.Replace(content, "CLASS=\"layui[^\"]*\"", "", RegexOptions.IgnoreCase);
			}
			catch
			{
				// HtmlEncode turns the raw content into plain text inside the styled error box, so
				// its markup is not rendered.
				window.ContentPanel.Text = "<div style=\"padding:10px;background:#fff3f3;border:1px solid #ffb7b7;color:#e53935;\">内容过长或格式异常，请联系管理员！ <hr />" + WebUtility.HtmlEncode(content) + "</div>";
			}
			await window.ShowDialog(owner);
		}
	}
}
