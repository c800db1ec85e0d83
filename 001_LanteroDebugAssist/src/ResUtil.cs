/*
 * Loads three named images from the resource set embedded in the running assembly into a table and
 * hands them out by name. InitResources must run before GetImage can return anything.
 */
#region Using Directives

using System.Reflection;
using System.Resources;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;

#endregion

namespace Lantero.DebugAssist
{
	public class ResUtil
	{
		private Hashtable	ImageTable;

		public ResUtil()
		{
			ImageTable	= new Hashtable ();
		}

		public void InitResources ()
		{
			// Clearing first lets InitResources run again, because Add would throw on a key
			// already present.
			ImageTable.Clear ();

			Assembly	objExe = System.Reflection.Assembly.GetExecutingAssembly();
			ResourceManager	rm = new ResourceManager ("Lantero.DebugAssist.General", objExe);
			
			// ArrowUp
			Image	img;
			img = (Image) rm.GetObject ("ArrowUp");
			if (img != null)
			{
				ImageTable.Add ("ArrowUp", img);
			}
			// ArrowDown
			img = (Image) rm.GetObject ("ArrowDown");
			if (img != null)
			{
				ImageTable.Add ("ArrowDown", img);
			}
			// PlayButton
			img = (Image) rm.GetObject ("PlayButton");
			if (img != null)
			{
				ImageTable.Add ("PlayButton", img);
			}

		}
		
		public Image GetImage (string name)
		{
			// Returns null for an unknown name, an image missing from the resources, or before
			// InitResources.
			Image	img = null;
			if (ImageTable.ContainsKey (name))
			{
				img = (Image) ImageTable [name];
			}
			return	img;
				
		}
	}
}
