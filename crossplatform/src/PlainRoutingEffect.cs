/// <summary>
/// Xamarin.Forms routing effect; the identifier given to the base constructor selects the platform
/// effect.
/// </summary>
internal class PlainRoutingEffect : Xamarin.Forms.RoutingEffect {
    public PlainRoutingEffect() : base(Module.ad<string>(-1544192548)) {
    }
}
