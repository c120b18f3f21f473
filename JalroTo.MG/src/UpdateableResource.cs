/*
 * Holds a content asset so that it can be swapped at run time. The interface Update reloads the
 * asset by name and unloads the previous instance, while UpdateManually sets a supplied value
 * directly.
 */
using Microsoft.Xna.Framework.Graphics;
using JalroTo.Logging;

namespace JalroTo.MG
{
	public class UpdateableResource<T> : IUpdateableResource
	{
		private readonly ContentManagerWithCache contentManager;
		private readonly string assetName;
		private T resource;

		private readonly ILogger logger = LogManager.GetLogger("UpdateableResource");

		public UpdateableResource(ContentManagerWithCache contentManager, string assetName, T resource)
		{
			this.contentManager = contentManager;
			this.assetName = assetName;
			this.resource = resource;
		}


		void IUpdateableResource.Update()
		{
			var oldResource = resource;

			// The new asset is loaded before the old one is unloaded, so Resource never refers to
			// an unloaded instance.
			resource = contentManager.LoadAsset<T>(assetName);

			contentManager.UnloadAsset(oldResource);
		}

		public void UpdateManually(T res)
		{
			// A null argument is ignored and the current resource is kept.
			if (res != null)
				resource = res;
		}

		public T Resource
		{
			get { return resource; }
		}

		string IUpdateableResource.AssetName
		{
			get { return assetName; }
		}
	}
}
