// A small stand-in replacement for the GoKit tween library, written from its callers in src/.
using System.Collections.Generic;

/// <summary>
/// Runs its tweens one after another; time left over when one ends goes on to the next.
/// Once destroyed, a chain does nothing more.
/// </summary>
public class GoTweenChain
{
	List<GoTween> tweens = new List<GoTween>();
	int current;
	bool currentBegun;
	bool isDestroyed;

	public GoTweenChain append( GoTween tween )
	{
		if (!isDestroyed && tween != null)
		{
			tweens.Add( tween );
		}
		return this;
	}

	public void play()
	{
		if (isDestroyed)
		{
			return;
		}
		current = 0;
		BeginCurrent();
		GoTweenRunner.Run( this );
	}

	/// <summary>Puts each remaining tween at its end at once, in order.</summary>
	public void complete()
	{
		if (isDestroyed)
		{
			return;
		}
		for (; current < tweens.Count; current++)
		{
			if (!currentBegun)
			{
				BeginCurrent();
			}
			tweens[current].Complete();
			currentBegun = false;
		}
		GoTweenRunner.Stop( this );
	}

	public void destroy()
	{
		isDestroyed = true;
		tweens.Clear();
		GoTweenRunner.Stop( this );
	}

	/// <summary>Advances the chain; returns false once it has nothing more to do.</summary>
	internal bool Update( float deltaTime )
	{
		if (isDestroyed)
		{
			return false;
		}
		while (current < tweens.Count)
		{
			GoTween tween = tweens[current];
			if (!tween.HasTarget)
			{
				// The target was destroyed: the chain ends where it is.
				current = tweens.Count;
				break;
			}
			deltaTime = tween.Advance( deltaTime );
			if (!tween.IsFinished)
			{
				return true;
			}
			current++;
			BeginCurrent();
		}
		return false;
	}

	void BeginCurrent()
	{
		currentBegun = current < tweens.Count;
		if (currentBegun)
		{
			tweens[current].Begin();
		}
	}
}
