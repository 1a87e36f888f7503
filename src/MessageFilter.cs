using System.Windows.Forms;

namespace HeightmapEditor
{
	/// <summary>
	/// Summary description for MessageFilter.
	/// </summary>
	public class MessageFilter : IMessageFilter
	{
		/// <summary>
		/// Returning true drops arrow-key key-downs before any control sees them.
		/// </summary>
		public bool PreFilterMessage(ref Message m)
		{
			if(m.Msg == 0x100) // WM_KEYDOWN
			{
				if(m.WParam.ToInt32() >= (int)Keys.Left && m.WParam.ToInt32() <= (int)Keys.Down) // Key code arrow keys
				{
					return true;
				}
			}
			return false;
		}
	}
}
