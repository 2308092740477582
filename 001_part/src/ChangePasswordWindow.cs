/*
 * Collects the old, new and confirmation passwords, checks them locally, asks for a captcha
 * through CaptchaWindow, then sends all three values to ServerGateway and reports the outcome in a
 * ResultDialog. Labels come from LocalizeHelper and are reapplied whenever its LanguageChanged
 * event fires. The subscription is removed when the window closes. Escape closes the window, and
 * pressing the border found at construction starts a window drag.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using RPSoft.Framework.Shared;
using RPSoft.Utils;

namespace BackEnd;

public sealed partial class ChangePasswordWindow : Avalonia.Controls.Window
{
	public ChangePasswordWindow()
	{
		InitializeComponent(true);
		// The static event keeps a reference to this window's handler until OnClosed removes it.
		LocalizeHelper.LanguageChanged += OnLanguageChanged;
		Closed += OnClosed;
		KeyDown += OnKeyDown;
		// FindControl may return null, so dragging is wired only when the border exists.
		Avalonia.Controls.Border border = this.FindControl<Avalonia.Controls.Border>(LabelCache.Get(1127882609));
		if (border != null)
		{
			border.PointerPressed += OnBorderPointerPressed;
		}
		// Labels are filled once here, so they are correct before any language change happens.
		ApplyLanguage();
	}

	/// <summary>
	/// The checks run in order and stop at the first failure, which shows a dialog and never
	/// reaches the server. For example, old "a", new "b" and confirm "b " fail at the mismatch
	/// step.
	/// </summary>
	private async void Submit()
	{
		string oldPassword;
		string newPassword;
		string confirmPassword;
		if (string.IsNullOrWhiteSpace(oldPassword = OldPasswordInput.Text))
		{
			await ResultDialog.ShowAsync(LocalizeHelper.GetText("往来单位确认", "Confirm Contact Unit"), null, MessageButtons.Ok, this);
		}
		else if (string.IsNullOrWhiteSpace(newPassword = NewPasswordInput.Text))
		{
			await ResultDialog.ShowAsync(LocalizeHelper.GetText("请输入名称", "Please enter a name"), null, MessageButtons.Ok, this);
		}
		else if (newPassword != (confirmPassword = ConfirmPasswordInput.Text))
		{
			// The comparison is exact, so entries differing only in whitespace or case are
			// rejected. The confirmation needs no blank check, since it must equal the non-blank new password.
			await ResultDialog.ShowAsync(LocalizeHelper.GetText("两次输入的相应不一致", "The corresponding inputs are inconsistent"), null, MessageButtons.Ok, this);
		}
		else
		{
			// A null or empty captcha ends the submission silently, with no dialog.
			string captcha = await CaptchaWindow.ShowAsync(this);
			if (!string.IsNullOrEmpty(captcha))
			{
				try
				{
					// Exceptions thrown by the request are caught below and shown with their
					// message, so the window stays open for another try.
					ActRsl result = await ServerGateway.ChangePasswordAsync(oldPassword, newPassword, captcha);
					// Any code other than Success counts as failure, and D is appended
					// to the shown message.
					if (result.C != RslCode.Success)
					{
						await ResultDialog.ShowAsync(LocalizeHelper.GetText("提交失败！" + result.D, "Submission failed!" + result.D), null, MessageButtons.Ok, this);
					}
					else
					{
						await ResultDialog.ShowAsync(LocalizeHelper.GetText("提交成功！", "Submitted Successfully!"), null, MessageButtons.Ok, this);
						// Because the dialog is awaited, the window closes only after the user
						// dismisses the success message.
						Close();
					}
				}
				catch (Exception ex)
				{
					await ResultDialog.ShowAsync(LocalizeHelper.GetText("提交失败！" + ex.Message, "Submission failed!" + ex.Message), null, MessageButtons.Ok, this);
				}
			}
		}
	}

	/// <summary>
	/// Shows the window as a dialog of owner.
	/// </summary>
	public static async Task ShowAsync(Avalonia.Controls.Window owner)
	{
		// The returned task completes when the window closes.
		await new ChangePasswordWindow().ShowDialog(owner);
	}

	private void OnLanguageChanged(object? sender, EventArgs e)
	{
		ApplyLanguage();
	}

	private void OnClosed(object? sender, EventArgs e)
	{
		LocalizeHelper.LanguageChanged -= OnLanguageChanged;
	}

	private void OnKeyDown(object? sender, KeyEventArgs e)
	{
		if (e.Key == Key.Escape)
		{
			Close();
		}
	}

	private void OnBorderPointerPressed(object? sender, PointerPressedEventArgs e)
	{
		// Dragging the border moves the whole window.
		BeginMoveDrag(e);
	}

	private void ApplyLanguage()
	{
		Title = LocalizeHelper.GetText("Đổi mật khẩu", "Change password");
		// The custom title bar copies the window title so both show the same text.
		TitleBar.Title = Title;
		OldPasswordLabel.Text = LocalizeHelper.GetText("Mật khẩu cũ", "Old password");
		NewPasswordLabel.Text = LocalizeHelper.GetText("Mật khẩu mới", "New password");
		ConfirmPasswordLabel.Text = LocalizeHelper.GetText("Xác nhận mật khẩu mới", "Confirm new password");
		SubmitButton.Content = LocalizeHelper.GetText("Gửi", "Submit");
	}

	private void OnSubmitClick(object? sender, RoutedEventArgs e)
	{
		Submit();
	}
}
