/*
 * Shows one shared splash window with a looping four-frame image animation, a pulsing status line
 * and download progress text. Static methods can be called from any thread; they move onto the UI
 * thread and use a lock to read or create the shared instance, which the constructor registers and
 * OnClosed clears. Two dispatcher timers drive the frame animation and the pulsing. OnClosed stops
 * them and disposes the frame bitmaps, while a Closed handler resets the static scroll fields.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RPSoft.Utils;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;

namespace BackEnd;

/// <summary>
/// 启动画面窗口
/// </summary>
public sealed partial class SplashScreen : Window
{
    // 单例实例和锁对象
    private static readonly object _lockInstance = new();
    /// <summary>
    /// Shared instance read by ShowProgress and CloseSplash, and guarded by _lockInstance in the
    /// static methods and in OnClosed.
    /// </summary>
    private static SplashScreen? _instance;

    // 窗口状态
    private DateTime _lastResetTime;
    private DispatcherTimer? _pulsingTimer;
    private DispatcherTimer? _uiUpdateTimer;

    // 水龙头动画数据
    private List<Bitmap>? _faucetFrames;
    /// <summary>
    /// Delay in milliseconds for each frame, at the same index as in _faucetFrames; the animation
    /// timer takes its next interval from here.
    /// </summary>
    private List<int>? _frameDelays;
    private int _currentFrameIndex;

    // 字符动画数据
    private static string _currentChar = string.Empty;
    private static string _previousChar = string.Empty;
    private static int _charScrollOffset = 0;
    private static int _scrollDirection = 0;
    private static int _delaySteps = 0;
    private static int _visibleChars = 1024;

    // 速度统计 - 使用RPSoft.Utils中的SpeedStats
    private static readonly SpeedStats _speedStats = new();

    /// <summary>
    /// 构造函数
    /// </summary>
    public SplashScreen()
    {
        InitializeComponent(true);
        _instance = this;
        _lastResetTime = DateTime.Now;

        // 设置标题文本
        titleText.Text = LocalizeHelper.GetText(LabelCache.Get(1127924258), LabelCache.Get(1127924287));
        statusText.Text = LocalizeHelper.GetText(LabelCache.Get(1127924296), LabelCache.Get(1127924319));

        // 添加语言切换事件监听
        EventHandler onLanguageChanged = ( _, _ ) => {
            titleText.Text = LocalizeHelper.GetText(LabelCache.Get(1127924258), LabelCache.Get(1127924287));
            statusText.Text = LocalizeHelper.GetText(LabelCache.Get(1127924296), LabelCache.Get(1127924319));
        };
        LocalizeHelper.LanguageChanged += onLanguageChanged;
        // Removing the handler on close stops the static language event from keeping this window
        // alive.
        this.Closed += ( _, _ ) => LocalizeHelper.LanguageChanged -= onLanguageChanged;

        // 添加关闭事件
        this.Closed += OnSplashClosed;

        // 添加点击事件处理拖动
        var titleBar = this.FindControl<Border>(LabelCache.Get(1127882609));
        // Dragging works only if a border with this name exists in the markup; otherwise the title
        // bar cannot be used to move the window.
        if (titleBar != null)
        {
            titleBar.PointerPressed += (_, e) => {
                this.BeginMoveDrag(e);
            };
        }

        InitializeDisplay();

        // 创建闪烁效果计时器
        _pulsingTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(900)
        };
        _pulsingTimer.Tick += OnPulsingTimerTick;

        // 启动闪烁计时器
        _pulsingTimer.Start();

        // 初始化动画资源
        InitializeAnimationResources();
    }

    /// <summary>
    /// 窗口关闭时清理资源
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);

        // 清理计时器
        _pulsingTimer?.Stop();
        _pulsingTimer = null;

        _uiUpdateTimer?.Stop();
        _uiUpdateTimer = null;

        // 清理动画资源
        if (_faucetFrames != null)
        {
            foreach (var bmp in _faucetFrames)
            {
                bmp?.Dispose();
            }
            _faucetFrames.Clear();
            _faucetFrames = null;
        }

        _frameDelays?.Clear();
        _frameDelays = null;

        // 清理单例
        lock (_lockInstance)
        {
            // Only the instance that is still registered is cleared, so closing an older window
            // leaves a newer instance in place.
            if (_instance == this)
            {
                _instance = null;
            }
        }
    }

    /// <summary>
    /// 显示启动画面窗口（静态方法，用于任何线程调用）
    /// </summary>
    public static Task ShowSplashAsync(Window owner)
    {
        // 在UI线程显示窗口
        return Dispatcher.UIThread.InvokeAsync(async () =>
        {
            SplashScreen? window;
            bool shouldShow;

            lock (_lockInstance)
            {
                // 确保单例存在
                _instance ??= new SplashScreen();
                window = _instance;

                // 如果窗口还没显示
                shouldShow = !window.IsVisible;
                if (shouldShow)
                {
                    window._lastResetTime = DateTime.Now;
                    window._pulsingTimer?.Start();
                    window._uiUpdateTimer?.Start(); // 确保UI更新计时器也启动
                }
            }

            if (shouldShow && window != null)
            {
                // ShowDialog is awaited outside the lock, since C# does not allow await inside a
                // lock and the wait lasts until the window closes.
                await window.ShowDialog(owner);
            }
        });
    }

    /// <summary>
    /// 初始化显示：创建动画帧的UI更新计时器
    /// </summary>
    private void InitializeDisplay()
    {
        _currentFrameIndex = 0;
        _uiUpdateTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(150)
        };
        _uiUpdateTimer.Tick += (_, _) =>
        {
            // Skips ticks while no frames are loaded or after OnClosed has cleared them.
            if (_faucetFrames is null || _faucetFrames.Count == 0)
            {
                return;
            }

            // Wraps the index: with four frames, index 3 advances to 0.
            _currentFrameIndex = (_currentFrameIndex + 1) % _faucetFrames.Count;
            frameImage.Source = _faucetFrames[_currentFrameIndex];
            if (_frameDelays is not null && _uiUpdateTimer is not null)
            {
                // Each frame sets the wait before the next one; every loaded delay is 150 ms, so
                // the pace stays constant.
                _uiUpdateTimer.Interval = TimeSpan.FromMilliseconds(_frameDelays[_currentFrameIndex]);
            }
        };
        _uiUpdateTimer.Start();
    }

    /// <summary>
    /// 闪烁效果：状态文字在全亮和半亮之间切换
    /// </summary>
    private void OnPulsingTimerTick(object? sender, EventArgs e)
    {
        // Starting from full opacity, this alternates 0.5, 1, 0.5 on each 900 ms tick.
        statusText.Opacity = statusText.Opacity < 1 ? 1 : 0.5;
    }

    /// <summary>
    /// 加载动画帧（占位图片）
    /// </summary>
    private void InitializeAnimationResources()
    {
        _faucetFrames = new List<Bitmap>();
        _frameDelays = new List<int>();
        for (var i = 0; i < 4; i++)
        {
            // The stream is disposed at the end of each iteration, after Bitmap has read it.
            using var stream = AssetLoader.Open(new Uri($"avares://BackEnd/src/Assets/splash_{i}.png"));
            _faucetFrames.Add(new Bitmap(stream));
            _frameDelays.Add(150);
        }

        frameImage.Source = _faucetFrames[0];
    }

    /// <summary>
    /// 窗口关闭后重置下载进度的静态状态
    /// </summary>
    private void OnSplashClosed(object? sender, EventArgs e)
    {
        _currentChar = string.Empty;
        _previousChar = string.Empty;
        _charScrollOffset = 0;
        _scrollDirection = 0;
        _delaySteps = 0;
    }

    /// <summary>
    /// 下载进度（任何线程调用）：在UI线程显示已接收的字节数
    /// </summary>
    public static void ShowProgress(long bytesReceived)
    {
        Dispatcher.UIThread.Post(() =>
        {
            // Whenever a current notification window exists, its progress bar is set to the raw
            // byte count.
            if (NotificationWindow2.Current is not null)
            {
                NotificationWindow2.Current.TransferProgressBar.Value = bytesReceived;
            }

            lock (_lockInstance)
            {
                if (_instance is not null)
                {
                    // Integer division truncates to whole kilobytes: 1,536,000 bytes gives 1500,
                    // written with the group separator of LocalizeHelper's culture.
                    _instance.statusText.Text = LocalizeHelper.GetText("Đang tải: ", "Downloading: ") + (bytesReceived / 1024).ToString("N0", LocalizeHelper.CultureInfo) + " KB";
                }
            }
        });
    }

    /// <summary>
    /// 关闭启动画面（任何线程调用）
    /// </summary>
    public static void CloseSplash()
    {
        Dispatcher.UIThread.Post(() =>
        {
            SplashScreen? window;
            lock (_lockInstance)
            {
                window = _instance;
            }

            // Close is called after the lock is released; with no instance registered, nothing
            // happens.
            window?.Close();
        });
    }
}
