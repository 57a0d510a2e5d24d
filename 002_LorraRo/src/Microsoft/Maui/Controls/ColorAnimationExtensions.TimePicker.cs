using CommunityToolkit.Maui.Core.Extensions;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Extension methods to <see cref="CommunityToolkit.Maui.Animations.ColorAnimationExtensions"/> that support <see cref="Microsoft.Maui.Controls.TimePicker"/>.
/// </summary>
public static class ColorAnimationExtensions_TimePicker
{
	/// <summary>
	/// Animates the <see cref="Microsoft.Maui.Controls.TimePicker.TextColor"/> of the <see cref="Microsoft.Maui.Controls.TimePicker"/>
	/// </summary>
	/// <param name="element"></param>
	/// <param name="color">
	/// The target color of the animation.
	/// </param>
	/// <param name="rate">
	/// The time interval of the animation in milliseconds. 16ms by default.
	/// </param>
	/// <param name="length">
	/// The duration of the animation in milliseconds. 250ms by default.
	/// </param>
	/// <param name="easing">
	/// The <see cref="Easing"/> function applied on the animation. 
	/// If not specified, <see cref="Easing.Linear"/> will be used by default.
	/// </param>
	public static Task<bool> TextColorTo(this Microsoft.Maui.Controls.TimePicker element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);
		if (element is not TimePicker fadeElement)
		{
			throw new ArgumentException($"Element must implement {nameof(ITextStyle)}", nameof(element));
		}
		//Default to transparent text color to be able to animate it
		fadeElement.TextColor ??= Colors.Transparent;
		// The returned task completes only through this source: true from the commit's finished
		// callback, false if building or committing throws ArgumentException.
		var animationCompletionSource = new TaskCompletionSource<bool>();

		// Define all 4 color channels as independent animations, which all need to be completed before the 
		// animation is considered complete.
		try
		{
			// Each channel spans 0 to 1 of the parent, so all four run together over the whole
			// length; the commit is keyed by the picker and this method's name.
			new Animation
				{
					{ 0, 1, CreateRedAnimation(element, color.Red) },
					{ 0, 1, CreateGreenAnimation(element, color.Green) },
					{ 0, 1, CreateBlueAnimation(element, color.Blue) },
					{ 0, 1, CreateAlphaAnimation(element, color.Alpha) }
				}
				.Commit(element, nameof(TextColorTo), rate, length, easing, (d, b) => animationCompletionSource.SetResult(true));
		}
		catch (ArgumentException)
		{
			// We must ensure that the awaiting Task gets cancelled if the Animation
			// throws an Exception. Otherwise it might never finish.
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task;
	}

	/// <summary>
	/// The start value is read here, before commit, so the fade begins from the picker's colour at
	/// call time.
	/// </summary>
	static Animation CreateRedAnimation(TimePicker element, float targetRed)
	{
		// Each tick reads the current colour and swaps in one channel, so the four channel
		// animations combine rather than overwrite each other.
		return new Animation(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);
	}

	static Animation CreateGreenAnimation(TimePicker element, float targetGreen)
	{
		return new Animation(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);
	}

	static Animation CreateBlueAnimation(TimePicker element, float targetBlue)
	{
		return new Animation(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);
	}

	static Animation CreateAlphaAnimation(TimePicker element, float targetAlpha)
	{
		return new Animation(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);
	}
}
