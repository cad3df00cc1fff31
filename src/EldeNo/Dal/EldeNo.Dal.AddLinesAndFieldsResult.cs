/*
 * Plain result holder of three settable integers, with no logic of its own.
 */
namespace EldeNo.Dal
{
	internal class AddLinesAndFieldsResult
	{

		public int FieldIndex
		{
			get;
			set;
		}

		public int FieldCount
		{
			get;
			set;
		}

		public int InvisibleFieldCount
		{
			get;
			set;
		}

	}
}
