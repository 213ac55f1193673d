/// <summary>
/// Xamarin.Forms routing effect; the identifier given to the base constructor selects the platform
/// effect.
/// </summary>
internal class AltRoutingEffect : Xamarin.Forms.RoutingEffect {
    public AltRoutingEffect() : base(Module.ad<string>(-970453137)) {
    }
}
