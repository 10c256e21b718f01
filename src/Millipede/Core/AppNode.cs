/*
 * A scene-graph node that pairs a display object with child nodes and per-node services: a tween
 * manager, a frame dispatch, a coroutine manager and an event handler. Update drives those
 * services and then every child, so calling it on a root advances the whole tree each frame. The
 * constructor resolves the graphics engine, audio engine and resource loader from
 * TinyIoCContainer.Current, so those types must be registered before any node is built. Dispose
 * tears the subtree down and nulls each service, which is why most methods check for null first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TinyIoC;

namespace Millipede.Core
{
  public class AppNode : IDisposable
  {
    public RALTAVIO.DisplayObject View { get; private set; }
    /// <summary>
    /// Set to null by Dispose; the null checks in Remove, Update and the recursive helpers depend
    /// on that.
    /// </summary>
    public List<AppNode> Children { get; private set; }
    protected TweenManager TweenManager { get; set; }
    public FrameDispatch Dispatch { get; private set; }
    public EventHandler EventHandler { get; protected set; }
    public TinyIoCContainer ioc { get; protected set; }
    public bool Disposed { get; private set; }
    /// <summary>
    /// Objects owned by this node and disposed at the end of Dispose; every button and touch area
    /// made by AddButton or AddTouchArea lands here.
    /// </summary>
    protected List<IDisposable> disposables;
    /// <summary>
    /// Callbacks run by Dispose in the order added, before any entry of disposables is disposed.
    /// </summary>
    protected List<Action> disposeActions;

    protected RALTAVIO.TK421Commander graphicsEngine;
    protected IAudioEngine audioEngine;
    protected RALTAVIO.ITK421ResourceLoader resourceLoader;

    public AppNode()
    {
      this.Disposed = false;
      this.View = new RALTAVIO.DisplayObject();
      this.View.LocalTransform = OpenTK.Matrix4.Identity;
      this.Children = new List<AppNode>();
      this.EventHandler = new EventHandler();
      this.Dispatch = new FrameDispatch();
      this.TweenManager = new TweenManager();
      this.disposables = new List<IDisposable>();
      this.disposeActions = new List<Action>();

      this.ioc = TinyIoCContainer.Current;
      this.graphicsEngine = ioc.Resolve<RALTAVIO.TK421Commander>();
      this.audioEngine = ioc.Resolve<IAudioEngine>();
      this.resourceLoader = ioc.Resolve<RALTAVIO.ITK421ResourceLoader>();
      this.coroutineManager = new CoroutineManager();
    }

    /// <summary>
    /// Only records the child so this node's Update and Dispose reach it; this node's View is not
    /// touched, so the child's View has to be parented separately. Duplicates are not checked, so a
    /// child added twice is updated twice per frame.
    /// </summary>
    public virtual AppNode Add(AppNode child)
    {
      this.Children.Add(child);
      return child;  
    }

    /// <summary>
    /// Disposes before removing, so the child is torn down even after this node's own Dispose has
    /// nulled Children. Pass dispose as false to detach a child and keep it alive for adding
    /// elsewhere.
    /// </summary>
    public virtual void Remove(AppNode child, bool dispose = true)
    {
      if (dispose)
        child.Dispose();

      if (this.Children != null)
        this.Children.Remove(child);
    }

    /// <summary>
    /// Per frame this node's tweens, dispatch and coroutines run first, then each child
    /// depth-first, so a parent's changes are visible to its children in the same frame.
    /// </summary>
    public virtual void Update()
    {
      if (this.TweenManager != null)
        this.TweenManager.Update();

      if (this.Dispatch != null)
        this.Dispatch.Update();

      if (this.coroutineManager != null)
        this.coroutineManager.Update();

      if (this.Children != null)
      {
        // The ToArray snapshot lets a child's Update add or remove siblings without breaking the
        // loop; a child added during this loop first updates on the next call.
        foreach (AppNode i in this.Children.ToArray())
          i.Update();
      }
    }

    /// <summary>
    /// Forwards to this node's TweenManager, which Dispose nulls, so the node must not be disposed;
    /// tweens made here advance only through this node's Update.
    /// </summary>
    public Tween Tween(
      object target, object properties,
      float[] easing = null, RepeatMode repeatMode = RepeatMode.None,
      int delay = 0,
      Action onBegin = null, Action onUpdate = null, Action onCompletion = null, bool overwrite = false)
    {
      return this.TweenManager.Tween(target, properties, easing, repeatMode, delay, onBegin, onUpdate, onCompletion, overwrite);
    }

    /// <summary>
    /// Cancels without completing; with recursion each descendant does the same, depth-first.
    /// </summary>
    public void CancelAllTweens(bool recurseAppNodeChildren = false)
    {
      if (this.TweenManager != null)
        this.TweenManager.CancelAll();

      if (recurseAppNodeChildren && this.Children != null)
      {
        foreach (AppNode i in this.Children.ToArray())
          i.CancelAllTweens(recurseAppNodeChildren);
      }
    }

    protected CoroutineManager coroutineManager;
    /// <summary>
    /// Coroutines added here run from this node's Update; the node must be live, since Dispose
    /// nulls the manager and this call has no null check.
    /// </summary>
    public Coroutine AddCoroutine(IEnumerator<IYield> enumerator)
    {
      return this.coroutineManager.AddCoroutine(enumerator);
    }

    public void RemoveCoroutine(Coroutine coroutine, bool removeSubCoroutines = true)
    {
      if (this.coroutineManager != null)
        this.coroutineManager.RemoveCoroutine(coroutine, removeSubCoroutines);
    }

    public void RemoveAllCoroutines(bool recurseAppNodeChildren = false)
    {
      if (this.coroutineManager != null)
        this.coroutineManager.RemoveAllCoroutines();

      if (recurseAppNodeChildren && this.Children != null)
      {
        foreach (AppNode i in this.Children.ToArray())
          i.RemoveAllCoroutines(recurseAppNodeChildren);
      }
    }

    public void ClearDispatch(bool recurseAppNodeChildren = false)
    {
      if (this.Dispatch != null)
        this.Dispatch.Clear();

      if (recurseAppNodeChildren && this.Children != null)
      {
        foreach (AppNode i in this.Children.ToArray())
          i.ClearDispatch(recurseAppNodeChildren);
      }
    }

    /// <summary>
    /// Each AddButton overload builds a Button on this node's event dispatch and registers it as a
    /// disposable, so it is disposed with the node or by DisposeInteractives.
    /// </summary>
    public Button AddButton(RALTAVIO.DisplayObject clip, Action doThis)
    {
      var button = new Button(clip, doThis, this.EventHandler.EventDispatch);
      this.AddDisposable(button);
      return button;
    }

    public Button AddButton(
        RALTAVIO.DisplayObject clip, System.Drawing.RectangleF rect,
        Action doThis)
    {
      var button = new Button(clip, rect, doThis, this.EventHandler.EventDispatch);
      this.AddDisposable(button);
      return button;
    }

    public Button AddButton(
        RALTAVIO.DisplayObject clip, System.Drawing.RectangleF rect,
        Action<Button> doThis)
    {
      var button = new Button(clip, rect, doThis, this.EventHandler.EventDispatch);
      this.AddDisposable(button);
      return button;
    }

    public Button AddButton(
        RALTAVIO.DisplayObject clip, Polygon polygon,
        Action doThis)
    {
      var button = new Button(clip, polygon, doThis, this.EventHandler.EventDispatch);
      this.AddDisposable(button);
      return button;
    }

    public Button AddButton(
        RALTAVIO.DisplayObject clip, float boundsPadding,
        Action doThis)
    {
      var button = new Button(clip, boundsPadding, doThis, this.EventHandler.EventDispatch);
      this.AddDisposable(button);
      return button;
    }

    public Button AddButton(RALTAVIO.DisplayObject clip, Action<Button> doThis)
    {
      var button = new Button(clip, doThis, this.EventHandler.EventDispatch);
      this.AddDisposable(button);
      return button;
    }

    /// <summary>
    /// Bounds-based touch area with zero padding; the padded overload passes its padding through
    /// unchanged.
    /// </summary>
    public TouchArea AddTouchArea(RALTAVIO.DisplayObject displayObject)
    {
      var touchArea = TouchArea.Bounds(displayObject, this.EventHandler.EventDispatch, 0f);
      this.AddDisposable(touchArea);
      return touchArea;
    }

    public TouchArea AddTouchArea(RALTAVIO.DisplayObject displayObject, float padding)
    {
      var touchArea = TouchArea.Bounds(displayObject, this.EventHandler.EventDispatch, padding);
      this.AddDisposable(touchArea);
      return touchArea;
    }

    public TouchArea AddTouchArea(RALTAVIO.DisplayObject displayObject, System.Drawing.RectangleF rect)
    {
      var touchArea = TouchArea.Rect(displayObject, rect, this.EventHandler.EventDispatch);
      this.AddDisposable(touchArea);
      return touchArea;
    }

    public TouchArea AddTouchArea(RALTAVIO.DisplayObject displayObject, Polygon polygon)
    {
      var touchArea = TouchArea.Polygon(displayObject, polygon, this.EventHandler.EventDispatch);
      this.AddDisposable(touchArea);
      return touchArea;
    }

    /// <summary>
    /// Recurses into children before handling this node; only Button and TouchArea entries are
    /// disposed, and other disposables are left alone.
    /// </summary>
    public void DisposeInteractives(bool recursive)
    {
      if (recursive && this.Children != null)
      {
        foreach (AppNode child in this.Children)
          child.DisposeInteractives(recursive);
      }
      
      if (this.disposables != null)
      {
        foreach (IDisposable disposable in this.disposables)
        {
          if (disposable is TouchArea || disposable is Button)
            disposable.Dispose();
        }
      }
    }

    /// <summary>
    /// Halts activity in the subtree while keeping it alive: View.StopAll on this node, then
    /// dispatch, coroutines and tweens cleared recursively. Unlike Dispose nothing is nulled, so
    /// the node stays usable.
    /// </summary>
    public void KillAll()
    {
      this.View.StopAll();
      this.ClearDispatch(true);
      this.RemoveAllCoroutines(true);
      this.CancelAllTweens(true);
    }

    public void AddDisposable(IDisposable disposable)
    {
      disposables.Add(disposable);
    }

    /// <summary>
    /// Removing first hands ownership back, so with dispose as false the caller must dispose the
    /// object itself.
    /// </summary>
    public void RemoveDisposable(IDisposable disposable, bool dispose = true)
    {
      disposables.Remove(disposable);
      if (dispose)
        disposable.Dispose();
    }

    public void AddDisposeAction(Action disposeAction)
    {
      this.disposeActions.Add(disposeAction);
    }

    /// <summary>
    /// Order: flag set, View detached, children disposed recursively, then tweens, dispatch, event
    /// handler and coroutines, then dispose actions, then disposables. Each field is nulled after
    /// use, so a second call only detaches the View again.
    /// </summary>
    public virtual void Dispose()
    {
      this.Disposed = true;
      this.View.RemoveFromParent();

      if (this.Children != null)
      {
        // Iterating Children directly is fine here because a child's Dispose detaches only its own
        // View and never edits this list.
        foreach (AppNode appNode in this.Children)
          appNode.Dispose();

        this.Children = null;
      }

      if (this.TweenManager != null)
      {
        this.TweenManager.Dispose();
        this.TweenManager = null;
      }

      if (this.Dispatch != null)
      {
        this.Dispatch.Dispose();
        this.Dispatch = null;
      }

      if (this.EventHandler != null)
      {
        this.EventHandler.Dispose();
        this.EventHandler = null;
      }

      if (this.coroutineManager != null)
      {
        this.coroutineManager.Dispose();
        this.coroutineManager = null;
      }

      if (this.disposeActions != null)
      {
        // Run before the disposables, so a dispose action can still use objects held there.
        foreach (Action disposeAction in this.disposeActions)
          disposeAction();

        this.disposeActions = null;
      }

      if (this.disposables != null)
      {
        foreach (IDisposable disposable in this.disposables)
          disposable.Dispose();

        this.disposables = null;
      }
    }
  }
}
