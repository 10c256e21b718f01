/*
 * Keeps tweens grouped per target object in a dictionary and advances them whenever Update is
 * called. Tween builds one mapping per public property of the properties object and appends the
 * new tween to the target's list. Update calls each tween's Update with its target and drops those
 * that return false. The cancel and complete methods take tweens out of the lists, some of them
 * calling Complete as they go.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Millipede.Core
{
  public class TweenManager : IDisposable
  {
    /// <summary>
    /// Keyed by target, so a null target throws on lookup. Lists emptied by Update keep their key,
    /// which is why HasTween checks Count.
    /// </summary>
    private Dictionary<object, List<Tween>> currentTweens = new Dictionary<object, List<Tween>>();
    
    public Tween Tween(object target, object properties, 
      float[] easing = null, RepeatMode repeatMode = RepeatMode.None, int delay = 0, 
      Action onBegin = null, Action onUpdate = null, Action onCompletion = null, bool overwrite = false)
    {
      if (!currentTweens.ContainsKey(target))
        currentTweens[target] = new List<Tween>();

      var tweens = currentTweens[target];

      // Drops the target's existing tweens without completing them.
      if (overwrite)
        tweens.Clear();

      // Reflects over the properties object's public properties, so new { X = 10f, Alpha = 0f }
      // yields mappings named X and Alpha.
      var mappings = from x in properties.GetType().GetProperties()
        select new TweenMapping(target, properties, x.Name);

      // Duration is the number of easing samples, e.g. a 30-value easing array gives 30, and null
      // easing gives 0.
      var tween = new Tween()
      {
        Properties = mappings.ToList(),
        Easing = easing,
        Delay = delay,
        Duration = easing != null ? easing.Length : 0,
        RepeatMode = repeatMode
      };

      // Only callbacks actually passed in are assigned; otherwise the tween keeps whatever it
      // already holds.
      if (onBegin != null)
        tween.OnBegin = onBegin;

      if (onUpdate != null)
        tween.OnUpdate = onUpdate;

      if (onCompletion != null)
        tween.OnCompletion = onCompletion;

      tweens.Add(tween);

      return tween;
    }

    public void Update()
    {
      if(currentTweens.None())
        return;

      // Iterate over a copy so tweens may be added or removed while updating
      var safeCopy = currentTweens.ToDictionary(entry => entry.Key, entry => entry.Value);
      
      foreach (var entry in safeCopy)
      {
        // ToArray lets finished tweens be removed from the live list, which the copied dictionary
        // still shares, during this loop.
        foreach (Tween t in entry.Value.ToArray())
        {
          if (!t.Update(entry.Key))
            entry.Value.Remove(t);  
        }
        
      }
    }
    
    public void PauseAll()
    {
      foreach (var entry in currentTweens)
        entry.Value.ForEach((Tween t) => t.Pause());
    }
    
    public void ResumeAll()
    {
      foreach (var entry in currentTweens)
        entry.Value.ForEach((Tween t) => t.Resume());
    }

    public void CancelAll()
    {
      currentTweens.Clear();
    }

    /// <summary>
    /// Searches every target's list, and completion runs only after removal.
    /// </summary>
    public void CancelTween(Tween tween, bool complete = false)
    {
      foreach (var entry in currentTweens.Values)
        entry.Remove(tween);

      if (complete)
        tween.Complete();
    }
    
    public void CompleteTweensOf(object target)
    {
      if (currentTweens.ContainsKey(target))
      {
        var tweens = currentTweens[target];
        // Removing the key before completing means a completion callback that tweens the same
        // target gets a fresh list that is not lost.
        currentTweens.Remove(target);

        foreach (Tween t in tweens)
          t.Complete(target);
      }
    }
    
    /// <summary>
    /// With complete as false the tweens are dropped without Complete; removing a missing key does
    /// nothing.
    /// </summary>
    public void RemoveByObject(object target, bool complete = false)
    {
      if (complete && currentTweens.ContainsKey(target))
      {
        List<Tween> tweens = currentTweens[target];
        currentTweens.Remove(target);

        foreach (Tween tween in tweens)
          tween.Complete();
      }
      else
      {
        currentTweens.Remove(target);
      }
    }

    public bool HasTween(object target)
    {
      if (!currentTweens.ContainsKey(target)) return false;

      return currentTweens[target].Count > 0;
    }

    #region IDisposable implementation
    
    public void Dispose()
    {
      CancelAll();
    }

    #endregion
  }
}
