/*
 * Drives a 3D tracking camera from a model's 3D position and orientation. The listener is attached
 * only through the Target setter, which first detaches any previous target and then applies the
 * new pose at once. Dispose detaches only when a target has been set.
 */
namespace SolviZa
{
	public class AutoTrackingCamera3D : TrackingCamera3D, IModelListener
	{
		private PositionedModel trackingTarget;

		/// <summary>
		/// There is no constructor that sets the target, so the first set has no previous
		/// trackingTarget to detach from.
		/// </summary>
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
				if (positionedModel != null)
				{
					positionedModel.removeModelListener(this, r, p);
				}
				trackingTarget = value;
				Model.DestroyModelEventHandler p2 = onDestruction;
				Model.UpdateModelEventHandler r2 = onUpdate;
				// value must not be null; by this point the previous target is already detached.
				value.addModelListener(this, r2, p2);
				onUpdate(trackingTarget, null);
			}
		}

		public virtual void onDestruction(object subject, DestroyModelEvent e)
		{
		}

		public virtual void onUpdate(object subject, UpdateModelEvent e)
		{
			base.FixedTargetPosition = trackingTarget.Position3D;
			base.FixedTargetOrientation = trackingTarget.Orientation;
			base.update();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && trackingTarget != null)
			{
				trackingTarget.removeModelListener(this, onUpdate, onDestruction);
			}
			base.Dispose(disposing);
		}
	}
}
