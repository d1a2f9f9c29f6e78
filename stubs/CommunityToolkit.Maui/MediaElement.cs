// Stand-in for CommunityToolkit.Maui.Views.MediaElement (package not served here), the toolkit's video
// player, which is not rebuilt: a plain view without a player, for the landing slides' background helper.
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Views;

public class MediaElement : View
{
}
