namespace LorraRo;

/// <summary>
/// Shows a media clip (an animated image file) and plays it.
/// </summary>
public class LorraRoMediaClipPlayer : ContentView
{
    readonly Image media = new Image() { Aspect = Aspect.AspectFit };

    public LorraRoMediaClipPlayerSource MediaClipPlayerSource { get; set; }

    /// <summary>How often the clip repeats; 0 plays it on without end.</summary>
    public int LoopCount { get; set; }

    public LorraRoMediaClipPlayer(LorraRoMediaClipPlayerSource source, int loopcount, string path)
    {
        MediaClipPlayerSource = source;
        LoopCount = loopcount;
        Content = media;
        SetMedia(path);
    }

    /// <summary>
    /// Loads the clip at path (a local file) and starts it.
    /// </summary>
    public void SetMedia(string path)
    {
        media.Source = ImageSource.FromFile(path);
        media.IsAnimationPlaying = true;
    }
}
