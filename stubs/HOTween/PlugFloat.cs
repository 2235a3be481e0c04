// Stand-in for HOTween's float plug-in (Holoville.HOTween.Plugins.Core.PlugFloat): an end value given to
// TweenParms.Prop for a float field or property.
namespace Holoville.HOTween.Plugins.Core
{
    public class PlugFloat
    {
        internal readonly float EndValue;
        public PlugFloat(float p_endVal) { EndValue = p_endVal; }
    }
}
