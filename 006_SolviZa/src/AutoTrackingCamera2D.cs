/*
 * Keeps a 2D camera centred on a model and turned with it. On each update from the model it copies
 * Position into Center and sets Orientation to the negated heading. The constructor and the Target
 * setter attach the listener, and Dispose detaches it.
 */
namespace SolviZa
{
	public class AutoTrackingCamera2D : Camera2D, IModelListener
	{
		private PositionedModel trackingTarget;

		public AutoTrackingCamera2D(PositionedModel target)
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

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				trackingTarget.removeModelListener(this, onUpdate, onDestruction);
			}
			base.Dispose(disposing);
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
				onUpdate(trackingTarget, null);
			}
		}

		public virtual void onDestruction(object subject, DestroyModelEvent e)
		{
		}

		public virtual void onUpdate(object subject, UpdateModelEvent e)
		{
			base.Center = trackingTarget.Position;
			// Negating the heading turns the view against the target: a heading of 0.5 radians
			// gives an orientation of -0.5 radians.
			base.Orientation = new Angle(-trackingTarget.Heading.AngleValue.Radians);
			base.update();
		}
	}
}
