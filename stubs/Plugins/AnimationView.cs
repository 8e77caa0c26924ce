// Stand-in for Com.Airbnb.Xamarin.Forms.Lottie's AnimationView, which the registry does not serve.
// The animation is drawn by a platform renderer; this view holds its settings and plays nothing.
using Xamarin.Forms;

namespace Lottie.Forms
{
    public class AnimationView : View
    {
        public string Animation { get; set; }

        public bool AutoPlay { get; set; }

        public bool Loop { get; set; }
    }
}
