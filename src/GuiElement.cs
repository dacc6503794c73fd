/*
 * Holds a tree of rectangular GUI elements, each placed in normalized coordinates relative to its
 * parent. Each element caches a local transform and a combined screen transform, which are rebuilt
 * lazily after any setter or resize marks them invalid. Screen size and aspect flow down the tree
 * through ResizeScreen, which AddChild also calls so a new child inherits its parent's values.
 * Drawing walks the children in Z order after the element's own content, while mouse events walk
 * them in reverse, so the child drawn last gets the first chance to consume a press. Per-button
 * press flags turn a down and a later up on the same element into a click.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class GuiElement
	{
		// members =============================================================
		protected Vector2 positionRelParent;	// relative to parent width/height
		protected Vector2 sizeRelParent;		// relative to parent width/height
		protected Vector2 alignmentPointLocal;
		protected float angleDegrees;
		
		/// <summary>
		/// Extra scale applied after the size scale so the element keeps its width or height
		/// proportion on screens whose aspect differs from ReferenceAspect; set in ResizeScreen.
		/// </summary>
		protected Vector2 aspectScale = Vector2.one;

		/// <summary>
		/// Cached result of calculateLocalTransform, mapping this element's unit square into its
		/// parent's unit square; the flag below is cleared by invalidateLocalTransform and checked
		/// by LocalGuiTransform.
		/// </summary>
		protected Matrix4x4		localGuiTransform;		// screen pixel coordinates
		protected bool			localGuiTransformValid;

		/// <summary>
		/// Cached parent transform times local transform; invalidateTransform clears its flag for
		/// this element and its whole subtree.
		/// </summary>
		protected Matrix4x4		guiTransform;
		protected bool			guiTransformValid;

		protected GuiElement	parent;
		protected List<GuiElement> children;

		// Z-Order sorted arrays of children
		protected GuiElement[]	childrenForward;
		/// <summary>
		/// Snapshots of Children in sorted order and in reverse, rebuilt by
		/// ensureChildArraysAreValid; iterating an array snapshot does not throw if the list itself
		/// is changed during drawing or event handling.
		/// </summary>
		protected GuiElement[]	childrenBackward;
		
		/// <summary>
		/// One press flag per supported mouse button, set by HandleMouseDown and cleared by a
		/// release, by ResetButtonStates or by becoming invisible.
		/// </summary>
		protected bool[] isPressed;
		/// <summary>
		/// Last mouse position in local coordinates, stored on down and on move so HandleMouseMove
		/// can report a delta.
		/// </summary>
		protected Vector3 mousePos;

		protected GuiContent content;

		protected int z;
		protected bool zOrderValid;
		protected bool childArraysValid;
		protected GuiElementResizeMode resizeMode;
		
		protected GuiBehaviour behaviour;
		protected float viewportPixelWidth;
		protected float viewportPixelHeight;

		protected bool visible;
		protected bool shown;

		internal object UserData;
		
		internal const int SupportedMouseButtons = 3;
		
		/// <summary>
		/// Width-to-height ratio the layout is authored for; ResizeScreen compares the inherited
		/// aspect with it.
		/// </summary>
		internal const float ReferenceAspect = 2f / 3f;
		
		// construction ========================================================
		internal GuiElement()
		{
			children = new List<GuiElement>();
			isPressed = new bool[SupportedMouseButtons];
			Visible = true;
			// By default an element accepts mouse events, and a held press reports up and down as
			// the pointer leaves and re-enters it.
			WantsMouseEvents = true;
			ReleaseMouseOnLeave = true;
		}

		// properties ==========================================================
		internal float AngleDegrees // angle in degrees
		{
			get { return this.angleDegrees; }
			set
			{ 
				this.angleDegrees = value;
				invalidateLocalTransform();
			}
		}

		internal GuiElement Parent
		{
			get { return this.parent; }
		}
		
		internal Vector2 PositionRelParent
		{
			get { return this.positionRelParent; }
			set
			{ 
				this.positionRelParent = value;
				invalidateLocalTransform();
			}
		}
		
		internal Vector2 SizeRelParent
		{
			get { return this.sizeRelParent; }
			set
			{ 
				this.sizeRelParent = value;
				invalidateLocalTransform();
			}
		}

		internal Vector2 AlignmentPointLocal // relative to own width and height
		{
			get { return this.alignmentPointLocal; }
			set
			{ 
				this.alignmentPointLocal = value;
				invalidateLocalTransform();
			}
		}

		internal Matrix4x4 LocalGuiTransform
		{
			get
			{
				if (!localGuiTransformValid) calculateLocalTransform();
				return this.localGuiTransform;
			}
		}
		
		internal Matrix4x4 GuiTransform
		{
			get
			{
				// Recomputed on the first read after invalidation, which also refreshes the
				// viewport pixel size read by the two properties below.
				if (!guiTransformValid) calculateTransform();
				return this.guiTransform;
			}
		}

		internal float ViewportPixelWidth
		{
			get
			{
				if (!guiTransformValid) calculateTransform();
				return viewportPixelWidth;
			}
		}
		
		internal float ViewportPixelHeight
		{
			get
			{
				if (!guiTransformValid) calculateTransform();
				return viewportPixelHeight;
			}
		}

		internal GuiContent Content
		{
			get { return content; }
			set
			{
				this.content = value;
				if (this.content != null)
					this.content.Container = this;
			}
		}

		internal List<GuiElement> Children
		{
			get
			{
				if (!zOrderValid) sortChildrenByZ();
				return children;
			}
		}
		
		internal string Name { get; set; }

		internal bool Visible
		{
			set
			{
				// Both events fire before the field changes, so handlers reading Visible still see
				// the old value.
				if (value && !visible) OnBecameVisible();
				if (!value && visible) OnBecameInvisible();
				this.visible = value;
			}

			get { return this.visible; }
		}
		
		internal GuiElementResizeMode ResizeMode
		{
			get { return this.resizeMode; }
			set { this.resizeMode = value; }
		}

		internal float Aspect { get; private set; }

		internal int Z
		{
			get { return this.z; }
			set
			{
				// Only the parent's order is invalidated; the new order takes effect the next time
				// the parent reads Children or rebuilds its child arrays.
				this.z = value;
				if (this.parent != null)
					this.parent.invalidateChildOrder();
			}
		}
		
		internal bool WantsMouseEvents { get; set; }
		internal bool ReleaseMouseOnLeave { get; set; }

		internal float ScreenPixelWidth { get; private set; }

		internal float ScreenPixelHeight { get; private set; }
		
		// events ==============================================================
		internal delegate void MouseButtonEventHandler(GuiElement sender, int button,
		                                               Vector3 localPos, bool down);

		internal delegate void MouseMoveEventHandler(GuiElement sender, int button,
		                                             Vector3 localPos, Vector3 localDelta);

		// mouse events
		internal event MouseButtonEventHandler	OnMouseDown;
		internal event MouseButtonEventHandler	OnMouseUp;
		internal event MouseMoveEventHandler		OnMouseMove;
		internal event MouseButtonEventHandler	OnClicked;
		
		internal event EventHandler	OnTransformChanged;

		internal event EventHandler OnVisibilityChanged;

		internal event EventHandler OnShow;
		internal event EventHandler OnHide;
		
		// event invocations ----------------------------------------------------
		void OnBecameVisible()
		{
			if (OnVisibilityChanged != null) OnVisibilityChanged(this, null);
		}
		
		void OnBecameInvisible()
		{
			// all running button gestures need to be released when the element becomes invisible
			ResetButtonStates();
			
			if (OnVisibilityChanged != null) OnVisibilityChanged(this, null);
		}

		// element management --------------------------------------------------
		internal void ResetButtonStates()
		{
			// Clears press flags on this element and recursively on its whole subtree, so no
			// pending press can later turn into a click.
			for (int b = 0; b < SupportedMouseButtons; b++)
				isPressed[b] = false;
			
			if (children != null)
			{
				for (int i = 0; i < children.Count; i++)
					children[i].ResetButtonStates();
			}
		}
		
		internal void SetBehaviour(GuiBehaviour behaviour)
		{
			this.behaviour = behaviour;
		}
		
		internal GuiBehaviour GetBehaviour()
		{
			return this.behaviour;
		}

		internal void AddChild(GuiElement child)
		{
			children.Add(child);
			// The parent link is set before invalidating and resizing, because calculateTransform
			// reads the parent's GuiTransform; the child then gets this element's screen size and
			// Aspect, and is shown only if this element already is.
			child.parent = this;
			child.invalidateTransform();
			invalidateChildOrder();
			child.ResizeScreen(this.ScreenPixelWidth, this.ScreenPixelHeight, this.Aspect);
			if (this.shown) child.Show();
		}
		
		// brings a child above all others by decreasing its Z-Order value
		internal void BringToFront(GuiElement child)
		{
			// Children sort by descending Z and draw in that order, so the smallest Z is drawn
			// last and hit-tested first. Example: with Z values 3, 0 and 5 the child gets -1 and
			// moves to the end. The field is written directly rather than through Z, since this
			// element invalidates its own order itself.
			int minZ = int.MaxValue;
			foreach (GuiElement c in children)
				if (c.z < minZ) minZ = c.z;
			
			child.z = minZ - 1;
			invalidateChildOrder();
		}
		
		// removes a child element, child elements still retain their own children
		// the removed child still needs the parent's ScreenSize or Aspect fields!
		internal void RemoveChild(GuiElement child)
		{
			// Hiding happens while the child is still attached so OnHide reaches it and its
			// subtree; only the array snapshot is invalidated, because removal keeps the relative
			// order of the rest.
			if (this.shown) child.Hide();
			children.Remove(child);
			child.parent = null;
			child.invalidateTransform();
			invalidateChildArrays();
		}

		// removes all children, same as above applies also for the children's children...
		internal void RemoveAllChildren()
		{
			// Iterates a copy because RemoveChild changes the list.
			GuiElement[] childArray = children.ToArray();
			foreach (GuiElement c in childArray)
			{
				RemoveChild(c);
			}
			invalidateChildArrays();
		}
		
		// returns a Gui element with the specified name or null if not found
		// searches this element's children recursively
		internal GuiElement FindChild(string name)
		{
			// Depth-first search that checks this element before its children, in the list's
			// current order, and returns the first match.
			if (Name == name) return this;
			foreach (GuiElement c in children)
			{
				GuiElement child = c.FindChild(name);
				if (child != null) return child;
			}
			return null;
		}

		public void Show()
		{
			// The flag and event for this element come before its children's, so a parent's OnShow
			// runs before any child's; Hide follows the same order.
			this.shown = true;
			if (OnShow != null) OnShow(this, null);
			foreach (GuiElement c in children)
				c.Show();
		}
		
		public void Hide()
		{
			this.shown = false;
			if (OnHide != null) OnHide(this, null);
			foreach (GuiElement c in children)
				c.Hide();
		}

		// called whenever the screen resolution or aspect changes
		internal void ResizeScreen(float widthPx, float heightPx, float inheritedAspect)
		{
			this.ScreenPixelWidth = widthPx;
			this.ScreenPixelHeight = heightPx;
			
			// Example: an inherited aspect of 4/3 gives a factor of 2, so KeepHeight halves the x
			// scale and KeepWidth doubles the y scale; in both modes children inherit
			// ReferenceAspect and are not corrected a second time.
			float scaleFactor = inheritedAspect / ReferenceAspect;
			switch (resizeMode)
			{
				case GuiElementResizeMode.KeepHeight:
					aspectScale = new Vector2(1f / scaleFactor,  1f);
					Aspect = ReferenceAspect;
					break;
				case GuiElementResizeMode.KeepWidth:
					aspectScale = new Vector2(1f, scaleFactor);
					Aspect = ReferenceAspect;
					break;
				default:
					aspectScale = Vector2.one;
					Aspect = inheritedAspect;
					break;
			}
			
			// A new aspect scale changes the local transform and a new screen size changes pixel
			// measurements, so cached transforms and any text measurement must be recomputed.
			invalidateLocalTransform();
			
			if (Content is TextGuiContent) (Content as TextGuiContent).InvalidateMeasurement();
			
			foreach (GuiElement c in children)
				c.ResizeScreen(this.ScreenPixelWidth, this.ScreenPixelHeight, this.Aspect);
		}

		protected void invalidateTransform()
		{
			// Only combined transforms are invalidated down the subtree; children's local
			// transforms depend only on their own fields and stay valid.
			guiTransformValid = false;
			
			foreach (GuiElement e in children)
				e.invalidateTransform();
		}

		protected void invalidateLocalTransform()
		{
			this.localGuiTransformValid = false;
			invalidateTransform();
		}
		
		internal void InvalidateLocalTransform()
		{
			invalidateLocalTransform();
		}
		
		private void invalidateChildOrder()
		{
			zOrderValid = false;
			invalidateChildArrays();
		}
		
		private void invalidateChildArrays()
		{
			childArraysValid = false;
		}

		private void ensureChildArraysAreValid()
		{
			if (!childArraysValid)
			{
				// Reading Children sorts the list first if the Z order is stale, so both arrays
				// reflect the current order.
				childrenForward = Children.ToArray();
				childrenBackward = new GuiElement[childrenForward.Length];
				for (int i = 0; i < childrenForward.Length; i++)
					childrenBackward[i] = childrenForward[childrenForward.Length - i - 1];

				childArraysValid = true;
			}
		}
		
		protected virtual void calculateTransform()
		{
			// get parent width & height in screen coordinates
			Matrix4x4 parentGuiTransform = parent == null ? Matrix4x4.identity : parent.GuiTransform;
			// The parent's transform is applied to the unit square's corners to find what fraction
			// of the screen the parent spans; times the screen pixel size this gives the viewport
			// size. Reading parent.GuiTransform recomputes stale ancestors first.
			Vector3 topleft = parentGuiTransform.MultiplyPoint(new Vector3(0f, 0f, 0f));
			Vector3 bottomright = parentGuiTransform.MultiplyPoint(new Vector3(1f, 1f, 0f));
			Vector3 size = bottomright - topleft;
			
			// calculate combined transform cumulative from screen coordinates
			guiTransform = parentGuiTransform * LocalGuiTransform;
			
			// calculate width and height in pixel coordinates
			viewportPixelWidth = size.x * ScreenPixelWidth;
			viewportPixelHeight = size.y * ScreenPixelHeight;
			
			guiTransformValid = true;

			// Raised on every recomputation, including those triggered lazily by a getter or by
			// Draw on an invisible element.
			raiseOnTransformChanged();
		}

		protected void raiseOnTransformChanged()
		{
			if (OnTransformChanged != null) OnTransformChanged(this, null);
		}
		
		protected virtual void calculateLocalTransform()
		{
			// scale from parent-normalized to parent-pixel coordinates
			Matrix4x4 guiClientFull		= Matrix4x4.TRS(new Vector3(positionRelParent.x, positionRelParent.y, 0f),
			                                            Quaternion.identity, Vector3.one);
			Matrix4x4 guiClientScale	= Matrix4x4.Scale(new Vector3(sizeRelParent.x, sizeRelParent.y, 1f));
			Matrix4x4 aspectScaleM		= Matrix4x4.Scale(new Vector3(aspectScale.x, aspectScale.y, 1f));
			Matrix4x4 shiftAlignP		= Matrix4x4.TRS(new Vector3(-alignmentPointLocal.x, -alignmentPointLocal.y, 0f),
			                                            Quaternion.identity, Vector3.one);
			Matrix4x4 rotateZ			= Matrix4x4.TRS(Vector3.zero,
			                                            Quaternion.Euler(0, 0, angleDegrees), Vector3.one);
			
			// calculate local coordinate transform
			localGuiTransform = guiClientFull * guiClientScale * aspectScaleM * rotateZ * shiftAlignP;
			localGuiTransformValid = true;
		}

		protected void sortChildrenByZ()
		{
			// Descending by Z, so the highest Z comes first, is drawn first and ends up
			// underneath.
			children.Sort((element1, element2) => element2.z.CompareTo(element1.z));
			zOrderValid = true;
		}
		
		internal Rect GetViewportRect()
		{
			// The viewport starts at the parent's origin scaled to pixels, and is then clipped
			// against every ancestor by intersecting with the parent's own recursively clipped
			// rectangle.
			Vector3 pos = new Vector3(0, 0, 0);
			if (Parent != null)
				pos = Parent.GuiTransform.MultiplyPoint(pos);
			
			Rect viewportRect = new Rect(pos.x * ScreenPixelWidth, pos.y * ScreenPixelHeight,
				ViewportPixelWidth, ViewportPixelHeight);
			
			if (Parent != null)
			{
				Rect parentRect = Parent.GetViewportRect();
				
				float left   = Math.Max(viewportRect.xMin, parentRect.xMin);
				float top    = Math.Max(viewportRect.yMin, parentRect.yMin);
				float right  = Math.Min(viewportRect.xMax, parentRect.xMax);
				float bottom = Math.Min(viewportRect.yMax, parentRect.yMax);
				
				viewportRect = Rect.MinMaxRect(left, top, right, bottom);
			}
			
			return viewportRect;
		}

		// drawing -------------------------------------------------------------
		internal void Draw()
		{
			if (!shown && BuildInfo.ShouldShowDebug(true))
				Debug.LogWarning("Draw() called for GuiElement that's not shown.");

			// An invisible element skips its content and all children, but still brings its
			// transform up to date.
			if (!Visible)
			{
				if (!guiTransformValid)
					calculateTransform();
				
				return;
			}

			// Content draws before children, so children appear on top of it.
			if (Content != null)
				Content.Draw();
			
			ensureChildArraysAreValid();
			for (int i = 0; i < childrenForward.Length; i++)
				childrenForward[i].Draw();
		}

		internal void DrawOutline(Material material)
		{
			// we want a 1:1 ratio when drawing the outline
			// so we have to transform everything to actual window coordinates
			
			// prepare matrixes
			GL.Viewport(new Rect(0f, 0f,
			                     ScreenPixelWidth,
			                     ScreenPixelHeight - 17)); // adjust to make it work
			GL.LoadOrtho();
			GL.MultMatrix(GuiTransform);
			
			for (int p = 0; p < material.passCount; p++)
			{
				material.SetPass(p);
				
				GL.Begin(GL.LINES);
				for (int i = 0; i < 4; i++)
				{
					int ni = (i + 1) % 4; // next i
					
					GL.TexCoord(GuiContent.StandardQuad[i]);
					GL.Color(Color.gray);
					GL.Vertex(GuiContent.StandardQuad[i]);
					
					GL.TexCoord(GuiContent.StandardQuad[ni]);
					GL.Color(Color.gray);
					GL.Vertex(GuiContent.StandardQuad[ni]);
				}
				GL.End();
			}
		}

		// interaction ---------------------------------------------------------
		internal bool IsInsideLocal(Vector3 pos)
		{
			// Half-open range: a point on the x = 1 or y = 1 edge counts as outside, so two
			// adjacent elements never both contain it.
			return pos.x >= 0f && pos.x < 1f && pos.y >= 0f && pos.y < 1f;
		}

		internal bool HandleMouseDown(int b, Vector3 pos)
		{
			if (!Visible) return false;
			
			// transform mouse position
			Matrix4x4 parentGuiTransform = parent == null ? Matrix4x4.identity : parent.GuiTransform;
			// The inverse of parent times local transform maps the incoming point into this
			// element's unit square; storing it lets a later move compute a delta.
			mousePos = (LocalGuiTransform.inverse * parentGuiTransform.inverse).MultiplyPoint3x4(pos);

			ensureChildArraysAreValid();
			// Children are asked topmost first, and the first that accepts stops the search, so
			// elements underneath never see the press.
			for (int i = 0; i < childrenBackward.Length; i++)
			{
				GuiElement child = childrenBackward[i];

				// let children handle mouse down
				if (child.HandleMouseDown(b, pos)) return true;
			}

			// With WantsMouseEvents false the element passes events to its children but never
			// claims one itself.
			if (!WantsMouseEvents)
				return false;
			
			// test our own intersection
			Vector3 p = (LocalGuiTransform.inverse * parentGuiTransform.inverse).MultiplyPoint3x4(pos);
			if (IsInsideLocal(p))
			{
				// mouse down on us
				isPressed[b] = true;
				if (OnMouseDown != null) OnMouseDown(this, b, p, true);
				return true;
			}
			
			return false;
		}
		
		internal bool HandleMouseUp(int b, Vector3 pos)
		{
			if (!Visible) return false;
			
			// transform mouse position
			Matrix4x4 parentGuiTransform = parent == null ? Matrix4x4.identity : parent.GuiTransform;
			
			ensureChildArraysAreValid();
			for (int i = 0; i < childrenBackward.Length; i++)
			{
				GuiElement child = childrenBackward[i];
			
				// let children handle mouse up
				if (child.HandleMouseUp(b, pos)) return true;
			}

			if (!WantsMouseEvents)
				return false;
			
			// test our own intersection
			Vector3 p = (LocalGuiTransform.inverse * parentGuiTransform.inverse).MultiplyPoint3x4(pos);
			// Returns true only for a completed click, so a release that ends no press lets the
			// parent and remaining siblings test it too.
			bool ret = false;
			if (IsInsideLocal(p))
			{
				if (OnMouseUp != null) OnMouseUp(this, b, p, false);
				
				// A click needs both the press and the release on this element.
				if (isPressed[b])
				{
					// mouse click
					ret = true;
					isPressed[b] = false;
					if (OnClicked != null) OnClicked(this, b, p, false);
				}
			}
			// The mouse left this element but the button released outside of element bounds.
			// session over but no mouseclick is generated.
			else
			{
				// A release outside the element ends the press without a click; when ReleaseMouseOnLeave
				// is false, it also sends the OnMouseUp that leaving the element did not.
				if (!ReleaseMouseOnLeave && isPressed[b])
				{
					if (OnMouseUp != null) OnMouseUp(this, b, p, false);
				}
				isPressed[b] = false;
			}
			
			return ret;
		}
		
		internal void HandleMouseMove(int b, Vector3 pos)
		{
			if (!Visible) return;
			
			// transform mouse position
			Matrix4x4 parentGuiTransform = parent == null ? Matrix4x4.identity : parent.GuiTransform;
			// The delta is in this element's local units, measured from the last down or move
			// position.
			Vector3 previousPos = mousePos;
			mousePos = (LocalGuiTransform.inverse * parentGuiTransform.inverse).MultiplyPoint3x4(pos);
			Vector3 posDelta = mousePos - previousPos;
			
			ensureChildArraysAreValid();
			// Every child receives the move whatever the others do; unlike presses, moves are
			// never consumed.
			for (int i = 0; i < childrenBackward.Length; i++)
			{
				childrenForward[i].HandleMouseMove(b, pos);
			}
			
			bool mouseInside = IsInsideLocal(mousePos);
			
			if (!mouseInside)
			{
				// While a press is held and ReleaseMouseOnLeave is set, each move outside raises
				// OnMouseUp and each move back inside raises OnMouseDown, but isPressed stays set
				// so a release inside can still click.
				if (ReleaseMouseOnLeave && OnMouseUp != null && isPressed[b])
				{
					OnMouseUp(this, b, mousePos, false);
				}
			}
			else
			{
				// mouse re-entered a currently pressed element before button released
				if (ReleaseMouseOnLeave && OnMouseDown != null && isPressed[b])
				{
					OnMouseDown(this, b, mousePos, true);
				}
			}
			
			// OnMouseMove is only raised while the pointer is inside.
			if (OnMouseMove != null && IsInsideLocal(mousePos))
			 	OnMouseMove(this, b, mousePos, posDelta);
		}
	}
