using System;
using System.Collections;
using Bratetia.DNecw;

namespace Bratetia.Image
{
    /// <summary>
    /// Shared cache of opened ECW images with a user count. Order is least recently released first,
    /// so eviction from index 0 drops the oldest.
    /// </summary>
    public static class EcwObjectsPool
    {
        private static readonly ArrayList pool = new ArrayList();

        #region #1 Propiedades
        #region Parámetros
        private static int maxImg = int.MaxValue;
        /// <summary>
        /// Setting a smaller limit removes the excess images at once; those still in use are
        /// disposed on their last release if they no longer fit. This setter does not take the pool lock.
        /// </summary>
        public static int MaxImg
        {
            get { return EcwObjectsPool.maxImg; }
            set
            {
                EcwObjectsPool.maxImg = value;
                resizePool(EcwObjectsPool.maxImg);
            }
        }
        #endregion

        #region De estado
        public static int Count
        {
            get { return EcwObjectsPool.pool.Count; }
        }
        #endregion

        #endregion

        #region Métodos Públicos
        /// <summary>
        /// Closes and removes every pooled image, whatever its user count.
        /// </summary>
        public static void ResetImages()
        {
            lock (EcwObjectsPool.pool)
            {
                EcwNet img;
                while (EcwObjectsPool.pool.Count > 0)
                {
                    img = (EcwNet)EcwObjectsPool.pool[0];
                    img.Close(true);
                    EcwObjectsPool.pool.Remove(img);
                }
            }
        }
        #endregion

        #region Métodos Internos
        /// <summary>
        /// Paths are lower-cased for lookup, so they match only if EcwNet.URL keeps the lower-cased
        /// form passed to its constructor. Each call adds one user; callers must balance it with
        /// Release or Discard.
        /// </summary>
        internal static EcwNet GetImage(string url)
        {
            url = url.Trim().ToLower();

            lock (EcwObjectsPool.pool)
            {

                // Se declara y se inicia una imagen
                EcwNet ecwImage = null;

                // Buscamos la imagen en la lista 
                int idx = findImage(url);

                // Si se encuentra, se devuelve el objeto
                if (idx >= 0)
                {
                    ecwImage = (EcwNet)EcwObjectsPool.pool[idx];
                }
                // Si no se encuentra se crea un objeto y se intenta añadir al contenedor
                else
                {

                    try
                    {
                        ecwImage = new EcwNet(url);
                        // When the pool has no room the image is returned uncached; Release later
                        // tries to add it again and disposes it if it still does not fit.
                        bool added = addImage(ecwImage);
                    }
                    catch (Exception ex)
                    {
                        // Here ecwImage is non-null only if the constructor succeeded and adding
                        // failed, so a partly opened image is not left behind.
                        if (ecwImage != null)
                        {
                            ecwImage.Dispose();
                        }
                        throw ex;
                    }
                }

                ecwImage.UserCount += 1;

                return ecwImage;
            }
        }
        /// <summary>
        /// Drops one user. The image stays open in the pool even when its count reaches zero; it is
        /// closed only on eviction. The caller's reference is set to null only when the image was
        /// disposed.
        /// </summary>
        internal static void Release(ref EcwNet ecwImage)
        {
            // Si la imagen es "null" no se hace nada
            if (ecwImage == null) return;

            lock (EcwObjectsPool.pool)
            {

                // Se decrementan los usuarios de la imagen
                ecwImage.UserCount -= 1;

                // En caso de ser encontrada en el buffer se intercambia al final, si no se encuentra se intenta añadir y, si no cabe, se destruye
                int idx = EcwObjectsPool.pool.IndexOf(ecwImage);
                if (idx >= 0)
                {
                    // Moving it to the end marks it as most recently used, so it is evicted last.
                    EcwObjectsPool.pool.Remove(ecwImage);
                    EcwObjectsPool.pool.Add(ecwImage);
                }
                else if (!addImage(ecwImage) && ecwImage.UserCount <= 0)
                {
                    ecwImage.Dispose();
                    ecwImage = null;
                }

            }
        }
        /// <summary>
        /// Removes and disposes the image straight away, ignoring other users, and always clears
        /// the caller's reference. forceRelease is not read.
        /// </summary>
        internal static void Discard(ref EcwNet ecwImage, bool forceRelease)
        {
            // Si la imagen es "null" no se hace nada
            if (ecwImage == null) return;

            lock (EcwObjectsPool.pool)
            {

                // Se destruye la imagen sin hacer caso a los usuarios
                ecwImage.UserCount = 0;
                pool.Remove(ecwImage);
                ecwImage.Dispose();
                ecwImage = null;

            }
        }
        #endregion

        #region Métodos Privados
        /// <summary>
        /// Linear search by URL; callers pass an already lower-cased path.
        /// </summary>
        private static int findImage(IEquatable<string> url)
        {
            int index = 0;
            while (index < EcwObjectsPool.pool.Count)
            {
                EcwNet img = (EcwNet)EcwObjectsPool.pool[index];
                if (url.Equals(img.URL))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }
        private static bool addImage(EcwNet img)
        {
            // Frees one slot first, removing the oldest image (disposing it if unused) if the pool is full.
            EcwObjectsPool.resizePool(EcwObjectsPool.maxImg - 1);
            if (EcwObjectsPool.pool.Count < EcwObjectsPool.maxImg)
            {
                EcwObjectsPool.pool.Add(img);
                return true;
            }
            else
            {
                return false;
            }
        }
        private static void resizePool(int max)
        {
            while (EcwObjectsPool.pool.Count > max && EcwObjectsPool.pool.Count > 0)
            {
                EcwNet img = (EcwNet)EcwObjectsPool.pool[0];
                EcwObjectsPool.pool.RemoveAt(0);
                if (img.UserCount <= 0)
                {
                    img.Dispose();
                }
            }
        }
        #endregion
    }
}
