/*
 * Extends the MonoGame content manager so that named assets can be served from downloaded copies
 * in a per-user folder, with the default content used when no copy exists. LoadUpdateable
 * registers a name and wraps the loaded asset. For registered names, OpenStream then prefers the
 * cached file and records which names were actually read from it. UpdateResource writes new bytes
 * and DropResourceFromCache deletes a copy. Both re-hash the asset and queue its wrapper, and the
 * queued wrappers only reload when Update is called. The name arrays, hashes and wrapper set are
 * changed under one lock.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;
using JalroTo.MG.Platform;
using JalroTo.Client.Transport;
using JalroTo.Logging;
using System.Linq;
using System.Collections.Concurrent;

namespace JalroTo.MG
{
    public class ContentManagerWithCache : ContentManager, IResourcesCache
    {
		private readonly ILogger logger = LogManager.GetLogger("ContentManager");
		/// <summary>
		/// Guards writes to the name arrays and to the hash, resource and disposable collections;
		/// the name arrays are also read without it.
		/// </summary>
		private readonly object lockObject = new object();
		/// <summary>
		/// MD5 of the bytes OpenStream yields for each asset name; a null entry means no stream
		/// could be opened.
		/// </summary>
		private readonly Dictionary<string, byte[]> hashes = new Dictionary<string, byte[]>();
		private readonly HashSet<IUpdateableResource> resources = new HashSet<IUpdateableResource>();
		/// <summary>
		/// Wrappers waiting for Update to reload them, filled by UpdateResource and
		/// DropResourceFromCache.
		/// </summary>
		private readonly ConcurrentQueue<IUpdateableResource> updateQueue = new ConcurrentQueue<IUpdateableResource>();
		/// <summary>
		/// Disposables recorded by ReadAsset during LoadAsset; Unload disposes all of them, and
		/// UnloadAsset removes one after disposing it.
		/// </summary>
		private readonly HashSet<IDisposable> disposables = new HashSet<IDisposable>();
		private IPlatformServices platformServices;
        /// <summary>
        /// Names registered by LoadUpdateable. Both name arrays are replaced with new copies rather
        /// than edited in place, so lock-free readers such as OpenStream always see a whole array.
        /// </summary>
        private string[] resourcesNames = new string[0];
        /// <summary>
        /// Registered names that OpenStream actually served from a cached file, stored with '/'
        /// separators.
        /// </summary>
        private string[] localResourcesNames = new string[0];
		
		public ContentManagerWithCache(IServiceProvider serviceProvider, IPlatformServices platformServices) : base(serviceProvider)
		{
            this.platformServices = platformServices;
		}

		public ContentManagerWithCache(IServiceProvider serviceProvider, string rootDirectory, IPlatformServices platformServices) : base(serviceProvider,rootDirectory)
		{
            this.platformServices = platformServices;
		}

		/// <summary>
		/// Runs after the base reload so every registered wrapper re-reads its asset too.
		/// </summary>
		protected override void ReloadGraphicsAssets ()
		{
			base.ReloadGraphicsAssets ();
			foreach (var resource in resources)
				resource.Update();
		}
		
		/// <summary>
		/// Hashes through OpenStream. For a registered name with a cached file this hashes that
		/// file, otherwise the default content. Returns null when no stream opens.
		/// </summary>
		private byte[] CalculateHash(string assetName)
		{
            using (var stream = OpenStream(assetName))
		    {
                if (stream == null) return null;
		        
                logger.Debug("Calculating hash for {0}",assetName);
                using (var md5 = MD5.Create())
                {
                    var hash = md5.ComputeHash(stream);
                    logger.Debug("Calculted hash for {0} is {1}", assetName, hash.Log(b=>b.ToString("X2")));
                    return hash;
                }
            }
		}

        /// <summary>
        /// Maps an asset name under DownloadedResources in the user app folder, with no extension
        /// added: Models/boat becomes &lt;UserAppFolder&gt;/DownloadedResources/Models/boat.
        /// Creates the parent directory as a side effect, even when the caller only reads.
        /// </summary>
        private string GetResourceFileName(string assetName)
        {
            var localAppData = platformServices.UserAppFolder;
            var folder = Path.Combine(localAppData, "DownloadedResources");
            var fileName = Path.Combine(folder, assetName);
            fileName = Path.GetFullPath(fileName);
            var directoryName = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(directoryName))
            {
                logger.Debug("Creating cache directory {0}", directoryName);
                Directory.CreateDirectory(directoryName);
            }
            return fileName;
        }

        /// <summary>
        /// Returns null instead of throwing, both on any exception and, in read mode, when the file
        /// is missing. In write mode an existing file is opened at offset zero without being
        /// truncated.
        /// </summary>
        private FileStream GetResourceStream(string name,bool read)
        {
            try
            {
                var fileName = GetResourceFileName(name);
                logger.Debug("Resource file name for {0} is {1}", name, fileName);
                if (read)
                {
                    if (!File.Exists(fileName))
                    {
                        logger.Debug("Resource file {0} does not exists", fileName);
                        return null;
                    }
                    return File.OpenRead(fileName);
                }
                else
                {
                    if (!File.Exists(fileName))
                    {
                        logger.Debug("Creating new resource file {0}", fileName);
                        return File.Create(fileName);
                    }
                    return File.OpenWrite(fileName);
                }
            } catch (Exception ex)
            {
                logger.WarnException("Cannot open resource stream for "+name+" on "+(read?"read":"write"), ex);
                return null;
            }
        }
		
		public void Update()
		{
			IUpdateableResource resource;
			// Drains the queue on the calling thread, so queued reloads happen only when this is
			// called.
			while (updateQueue.TryDequeue(out resource))
				resource.Update();
		}
		
        public string[] Names
        {
            get { return resourcesNames; }
        }

        /// <summary>
        /// Null both for unknown names and for names whose hash could not be computed.
        /// </summary>
        public byte[] GetResourceHash(string name)
        {
            byte[] hash;
            lock(lockObject)
                if (hashes.TryGetValue(name, out hash))
                    return hash;

            return null;
        }
        
        public void DropResourceFromCache(string assetName)
        {
            // Acts only on assets that were actually loaded from a cached file. The check is
            // repeated under the lock because another thread may drop the name in between.
            if (localResourcesNames.Contains(assetName))
            {
                lock (lockObject)
                {
                    if (localResourcesNames.Contains(assetName))
                    {
                        var localList = new List<string>(localResourcesNames.Length - 1);
                        localList.AddRange(localResourcesNames.Where(name => name != assetName));
                        localResourcesNames = localList.ToArray();
                        logger.Info("Dropping from cahce "+assetName);
                        var fileName = GetResourceFileName(assetName);
                        if (File.Exists(fileName))
                        {
                            logger.Debug("Deleting {0} for {1}",fileName,assetName);
                            File.Delete(fileName);
                        }
                        // The file is gone, so this now hashes the default content that OpenStream
                        // falls back to.
                        hashes[assetName] = CalculateHash(assetName);
                        var resource = resources.FirstOrDefault(r => r.AssetName == assetName);
                        if (resource != null)
                        {
                            // Contains scans a snapshot of the queue, which keeps a wrapper from
                            // being queued twice while its reload is pending.
                            if (!updateQueue.Contains(resource))
                                updateQueue.Enqueue(resource);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers the name before loading so that OpenStream already prefers a cached file for
        /// it. Calling this twice for one name adds the name again and creates a second wrapper.
        /// </summary>
        public UpdateableResource<T> LoadUpdateable<T>(string assetName)
        {
            lock (lockObject)
            {
                var list = new List<string>(resourcesNames.Length + 1);
                list.AddRange(resourcesNames);
                list.Add(assetName);
                resourcesNames = list.ToArray();
                var mainResource = LoadAsset<T>(assetName);
                var resource = new UpdateableResource<T>(this, assetName, mainResource);
                hashes[assetName] = CalculateHash(assetName);
                resources.Add(resource);
                return resource;
            }
        }
        
        public Texture2D LoadImageFile(string fileName, GraphicsDevice graphicsDevice)
        {
            return null;
        }

        /// <summary>
        /// Removing the object from the set first keeps Unload from disposing it a second time.
        /// </summary>
        public void UnloadAsset<T>(T resource)
        {
            var disposable = resource as IDisposable;
            if (disposable != null)
            {
				disposables.Remove(disposable);
                disposable.Dispose();
            }
        }

        /// <summary>
        /// Afterwards resourcesNames is empty, so OpenStream stops preferring cached files until
        /// names are registered again.
        /// </summary>
        public override void Unload()
        {
			lock (lockObject)
			{
				resourcesNames = new string[0];
				foreach (var disposable in disposables)
					disposable.Dispose();
				disposables.Clear();
				resources.Clear();
				hashes.Clear();
			}
            base.Unload();
        }

        /// <summary>
        /// Reads through ReadAsset rather than Load, passing RecordDisposable so that created
        /// disposables are tracked. On any failure the cached copy is dropped and the read is
        /// retried once; a second failure propagates.
        /// </summary>
        public T LoadAsset<T>(string assetName)
        {
            try
            {
                return ReadAsset<T>(assetName,RecordDisposable);
            } catch (Exception ex)
            {
                logger.WarnException("Cannot load asset " + assetName, ex);
                DropResourceFromCache(assetName);
                return ReadAsset<T>(assetName,RecordDisposable);
            }
        }
		
		private void RecordDisposable(IDisposable disposable)
		{
			disposables.Add(disposable);
		}

        public void UpdateResource(string assetName, byte[] data)
        {
            // data must be non-null, since its Length is read here before the lock.
            logger.Debug("Updating {0} with data length: {1}", assetName, data.Length);
            lock (lockObject)
            {

                using (var stream = GetResourceStream(assetName, false))
                {
                    if (stream == null)
                    {
                        logger.Warn("Resource " + assetName + " not updated");
                        return;
                    }
                    // SetLength trims the tail of a longer old file: writing 60 bytes over a
                    // 100-byte file leaves 40 stale bytes until this cuts them.
                    stream.Write(data, 0, data.Length);
                    stream.SetLength(data.Length);
                }
                // The new file is hashed only if the name is registered; otherwise OpenStream
                // hashes the default content.
                hashes[assetName] = CalculateHash(assetName);
                var resource = resources.FirstOrDefault(r => r.AssetName == assetName);
                if (resource != null)
                {
                    if (!updateQueue.Contains(resource))
                        updateQueue.Enqueue(resource);
                }
            }
        }

        protected override Stream OpenStream(string assetName)
        {
            // Normalizes to '/' for matching against the name arrays, while the file path below
            // uses the name as given.
            var name = assetName.Replace(Path.DirectorySeparatorChar, '/');
            if (resourcesNames.Contains(name))
            {
                var resourceStream = GetResourceStream(assetName, true);
                if (resourceStream != null)
                {
                    logger.Info("Loading from local cache " + assetName + " size " + resourceStream.Length);
                    // Double-checked: the unlocked test skips the lock on repeat loads, and the
                    // locked test stops two threads from adding the same name.
                    if (!localResourcesNames.Contains(name))
                    {
                        lock (lockObject)
                        {
                            if (!localResourcesNames.Contains(name))
                            {
                                var localList = new List<string>(localResourcesNames.Length + 1);
                                localList.AddRange(localResourcesNames);
                                localList.Add(name);
                                localResourcesNames = localList.ToArray();
                            }
                        }
                    }
                    return resourceStream;
                }
                else
                    logger.Info("Loading default {0}", assetName);
            }
            return base.OpenStream(assetName);
        }
    }
}
