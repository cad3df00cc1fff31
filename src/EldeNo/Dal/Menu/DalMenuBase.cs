/*
 * Base for menu nodes, with a caption and an empty, overridable Destroy hook.
 */
namespace EldeNo.Dal.Menu
{
	public class DalMenuBase
	{
		public string Caption { get; set; }

		public virtual void Destroy()
		{

		}
	}
}
