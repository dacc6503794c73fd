using System.Reflection;
using UnityEngine;

internal abstract class GuiContent
	{
		protected GuiContent() {}

		// members =============================================================
		private GuiElement container;

		// properties ==========================================================

		internal GuiElement Container
		{
			get { return this.container; }
			set
			{
				var oldContainer = container;
				container = value;
				// Called on every assignment, even when the same container is set again, and gets
				// the previous one, which may be null.
				onContainerChanged(oldContainer);
			}
		}

		// methods -------------------------------------------------------------

		internal abstract void Draw();

		protected virtual void onContainerChanged(GuiElement oldContainer)
		{
		}

		// the standard quad with [0, 1] rectangular coordinates relative to its local frame
		internal static readonly DefaultQuad StandardQuad = new DefaultQuad();
		
		// the standard quad with [0, 1] rectangular coordinates on the screen.
		// used for sample texture rects.
		internal static readonly DefaultQuad StandardQuadTex = StandardQuad;
		
		[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = false)]
		internal class DefaultQuad
		{
			// the standard quad with [0, 1] rectangular coordinates
			private static readonly Vector3[] StandardQuad;

			static DefaultQuad()
			{
				StandardQuad = new Vector3[4];

				lock (StandardQuad)
				{
					StandardQuad = new[]
					{
						new Vector3(0, 1, 0),
						new Vector3(1, 1, 0),
						new Vector3(1, 0, 0),
						new Vector3(0, 0, 0)
					};
				}
			}
			
			/// <summary>
			/// Read-only access so callers cannot change the shared corners.
			/// </summary>
			public Vector3 this[int index]
			{
				get { return StandardQuad[index]; }
			}
		}
	}
