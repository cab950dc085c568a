namespace SolviZa
{
	/// <summary>
	/// Material of 3D surfaces, meshes, curtains and models.
	/// </summary>
	public class Material : BaseObject
	{
		unsafe public new InterMAPhics.BaseMaterial* getNativeObject()
		{
			return (InterMAPhics.BaseMaterial*)base.getNativeObject();
		}
	}
}
