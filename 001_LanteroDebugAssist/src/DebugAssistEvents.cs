using Microsoft.VisualStudio.Shell.Interop;

namespace Lantero.DebugAssist
{
	public sealed partial class DebugAssist : IVsSolutionEvents
	{
		/// <summary>
		/// Hooks the project item events to the handlers that mark the trace scope stale.
		/// </summary>
		private void AdviseProjectItemEvents()
		{
			EnvDTE.ProjectItemsEvents events = ProjectItemsEvents;
			if (events == null)
				return;
			events.ItemAdded += new EnvDTE._dispProjectItemsEvents_ItemAddedEventHandler(ProjectItemsEvents_ItemAdded);
			events.ItemRemoved += new EnvDTE._dispProjectItemsEvents_ItemRemovedEventHandler(ProjectItemsEvents_ItemRemoved);
			events.ItemRenamed += new EnvDTE._dispProjectItemsEvents_ItemRenamedEventHandler(ProjectItemsEvents_ItemRenamed);
		}

		/// <summary>
		/// Unhooks them once; the events object is cleared, so a second call does nothing.
		/// </summary>
		private void UnAdviseProjectItemEvents()
		{
			if (projectItemsEvents == null)
				return;
			projectItemsEvents.ItemAdded -= new EnvDTE._dispProjectItemsEvents_ItemAddedEventHandler(ProjectItemsEvents_ItemAdded);
			projectItemsEvents.ItemRemoved -= new EnvDTE._dispProjectItemsEvents_ItemRemovedEventHandler(ProjectItemsEvents_ItemRemoved);
			projectItemsEvents.ItemRenamed -= new EnvDTE._dispProjectItemsEvents_ItemRenamedEventHandler(ProjectItemsEvents_ItemRenamed);
			projectItemsEvents = null;
		}
	}
}
