/*
 * Keeps a 2D camera centred on a positioned model. The constructor and the Target setter register
 * onUpdate and onDestruction with the model. Every update notification copies the model's Position
 * into Center and refreshes the view. Heading is never read, so the view pans without turning.
 * Dispose unregisters before the base camera is disposed.
 */
namespace SolviZa
{
	public class AutoPanningCamera2D : Camera2D, IModelListener
	{
		private PositionedModel trackingTarget;

		public AutoPanningCamera2D(PositionedModel target)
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
					// If registering throws, the base camera is disposed before the exception
					// leaves the constructor.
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
			base.update();
		}
	}
}
