/*
 * Keeps a 3D panning camera aimed at a model's 3D position. The base camera starts at the target's
 * position paired with a default Meter distance. The listener registered by the constructor or the
 * Target setter moves FixedTarget on every model update. Dispose detaches from the model before
 * disposing the base camera.
 */
namespace SolviZa
{
	public class AutoPanningCamera3D : PanningCamera3D, IModelListener
	{
		private PositionedModel trackingTarget;

		public AutoPanningCamera3D(PositionedModel target)
			: base(new GeoPoint3D(target.Position, (WorldDistance)new Meter()))
		{
			bool flag = false;
			try
			{
				trackingTarget = target;
				target.addModelListener(this, onUpdate, onDestruction);
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		public PositionedModel Target
		{
			get
			{
				return trackingTarget;
			}
			set
			{
				PositionedModel positionedModel = trackingTarget;
				Model.DestroyModelEventHandler p = onDestruction;
				Model.UpdateModelEventHandler r = onUpdate;
				positionedModel.removeModelListener(this, r, p);
				trackingTarget = value;
				Model.DestroyModelEventHandler p2 = onDestruction;
				Model.UpdateModelEventHandler r2 = onUpdate;
				value.addModelListener(this, r2, p2);
				// Pushes the new target's position at once instead of waiting for its next update
				// notification.
				onUpdate(trackingTarget, null);
			}
		}

		public virtual void onDestruction(object subject, DestroyModelEvent e)
		{
		}

		public virtual void onUpdate(object subject, UpdateModelEvent e)
		{
			base.FixedTarget = trackingTarget.Position3D;
			base.update();
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// Stops the tracked model from driving this camera once it is disposed.
				if (disposing && trackingTarget != null)
				{
					Model.DestroyModelEventHandler p = onDestruction;
					Model.UpdateModelEventHandler r = onUpdate;
					trackingTarget.removeModelListener(this, r, p);
				}
			}
			finally
			{
				// Runs in finally so the base camera is disposed even if detaching throws.
				base.Dispose(disposing);
			}
		}
	}
}
