/*
 * Holds a projection's id, name, owner and definition text as plain read-write properties on a
 * BaseObject, with no native calls involved.
 */
using InterMAPhics;

namespace SolviZa
{
	public class ProjectionDefinition : BaseObject
	{
		private int id;

		private string name;

		private string owner;

		private string definition;

		public string Definition
		{
			get
			{
				return definition;
			}
			set
			{
				definition = value;
			}
		}

		public int ProjectionID
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		public string Owner
		{
			get
			{
				return owner;
			}
			set
			{
				owner = value;
			}
		}

		public string ProjectionName
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public ProjectionDefinition(int id, string name, string owner, string definition)
		{
			// flag becomes true only after all four fields are set, and the finally block disposes
			// the base object if anything before that throws. The early return still runs finally,
			// but with flag true it does nothing.
			bool flag = default(bool);
			try
			{
				this.id = id;
				this.name = name;
				this.owner = owner;
				this.definition = definition;
				flag = true;
				return;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		public ProjectionDefinition()
		{
		}
	}
}
