using Avalonia.Headless.XUnit;
using BackEnd;
using RPSoft.Framework.Shared;
using Xunit;

namespace Tests;

public class SmokeTests
{
    [AvaloniaFact]
    public async Task Licence_activation_is_refused_with_the_reason()
    {
        _ = StandIn.Url;
        var owner = Ui.Owner();
        var show = ActivationWindow.ShowAsync(owner);
        var window = await Ui.WaitFor<ActivationWindow>();
        window.LicenseKeyBox.Text = "KEY-1";
        Ui.Click(window, "ActivateButton");
        await Ui.Answer(0);
        await Ui.SolveCaptcha();
        var message = await Ui.Answer(-1);
        Assert.StartsWith("1127926807", message);
        window.Close();
        await show;
    }
}
