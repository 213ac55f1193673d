/*
 * Defines a routing effect resolved by name, and a button that carries a repository id.
 */
using Xamarin.Forms;

internal class EffectRoute : RoutingEffect
{
	public EffectRoute() : base("SyrinexEffects.ListViewMarginEffect")
	{ }
}

internal class RepoButton : Button
{
	public long RepoId { get; set; }
	public RepoButton(long repoId)
	{
		RepoId = repoId;
	}
}
