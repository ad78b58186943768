/*
 * Holds the image sources an application can draw from (local images, remote image servers, and
 * WMS, WMTS and KML providers) as collections edited in a property grid, plus one shared
 * DataConfiguration. Lookups address images by tags of the form "Prefix.Name": local images use
 * the "Local." prefix and every other source uses its provider's name. The shared DataConfig is
 * replaced when the Data setter is used or when a subscribed configuration reports a change, and
 * each read of LocalImages pushes the current one onto every local image.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Data.Common;

using Bratetia.Globalization;
using Bratetia.Data;
using Bratetia.Image.KML;
using Bratetia.Image.WMS;
using Bratetia.Image.WMTS;
using Bratetia.Network;
using Bratetia.SimpleControls;

namespace Bratetia.Image
{
  public class ImageConfiguration : GlobalizedObject
  {
    /// <summary>
    /// Starts as a fresh configuration so the constructor has something to subscribe to; it may
    /// later be replaced by the Data setter or by the change handler.
    /// </summary>
    internal DataConfiguration DataConfig = new DataConfiguration();


    public ImageConfiguration()
    {
      // Removing before adding keeps a single subscription, since removing a handler that is not
      // attached has no effect.
      DataConfig.OnDataConfigurationChanged -=
        new DataConfiguration.DataConfigurationChanged(_dataConfigurationChanged);
      DataConfig.OnDataConfigurationChanged +=
        new DataConfiguration.DataConfigurationChanged(_dataConfigurationChanged);
    }

    [WriteObject(false), System.ComponentModel.Browsable(false)]
    public DataConfiguration Data
    {
      get { return DataConfig; }
      set
      {
        // Subscribes to the incoming configuration; removing first means assigning the same
        // instance again does not attach the handler twice.
        DataConfig = value;
        DataConfig.OnDataConfigurationChanged -=
          new DataConfiguration.DataConfigurationChanged(_dataConfigurationChanged);
        DataConfig.OnDataConfigurationChanged +=
          new DataConfiguration.DataConfigurationChanged(_dataConfigurationChanged);
      }
    }

    private ImageCollection _localImages = new ImageCollection();

    [DisplayName(@"Imágenes Locales"),
    Description(@"Imágenes ubicadas en la red local"),
    Editor(typeof(CustomCollectionEditor), typeof(System.Drawing.Design.UITypeEditor)),
   System.ComponentModel.Browsable(true), System.ComponentModel.Category("Atributos")]
    public ImageCollection LocalImages
    {
      get
      {
        // Every read copies the current DataConfig onto each local image, so images added or a
        // configuration swapped since the last read are brought in line before the collection is
        // returned.
        foreach (Image image in _localImages)
          image.dataConfiguration = DataConfig;
        return _localImages;
      }
      set { _localImages = value; }
    }

    private ImageServerCollection _remoteImages = new ImageServerCollection();

    [DisplayName(@"Imágenes Remotas"),
    Description(@"Imágenes ubicadas en servidores remotos (IIS)"),
    System.ComponentModel.Category("Atributos"),
    System.ComponentModel.Browsable(true),
    Editor(typeof(CustomCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public ImageServerCollection RemoteImages
    {
      get { return _remoteImages; }
      set { _remoteImages = value; }
    }


    private WmsImageProviderCollection _wmsImageProviders = new WmsImageProviderCollection();
    [System.ComponentModel.Browsable(true), DisplayName(@"Imágenes WMS"),
	    Description(@"Imágenes ubicadas en servidores WMS"),
	    Editor(typeof(CustomCollectionEditor), typeof(System.Drawing.Design.UITypeEditor)),
	  System.ComponentModel.Category("Atributos")]
    public WmsImageProviderCollection WmsImageProviders
    {
        get { return _wmsImageProviders; }
        set { _wmsImageProviders = value; }
    }

	private WMTS.WmtsImageProviderCollection _wmtsImageProviders= new WMTS.WmtsImageProviderCollection();
    [System.ComponentModel.Browsable(true), DisplayName(@"Imágenes WMTS"),
	    Description(@"Imágenes ubicadas en servidores WMTS"),
	    Editor(typeof(CustomCollectionEditor), typeof(System.Drawing.Design.UITypeEditor)),
	  System.ComponentModel.Category("Atributos")]
	public WmtsImageProviderCollection WmtsImageProviders
    {
	    get { return _wmtsImageProviders; }
	    set { _wmtsImageProviders = value; }
	}

	private KmlImageProviderCollection _kmlImageProviders = new KmlImageProviderCollection();
	[System.ComponentModel.Browsable(true), DisplayName(@"Imágenes KML"),
	    Description(@"Imágenes ubicadas en servidores KML"),
	    Editor(typeof(CustomCollectionEditor), typeof(System.Drawing.Design.UITypeEditor)),
	  System.ComponentModel.Category("Atributos")]
	public KmlImageProviderCollection KmlImageProviders
	{
		get { return _kmlImageProviders; }
		set { _kmlImageProviders = value; }
	}


    /// <summary>
    /// Lista de imagenes (locales, remotas, WMS, WMTS y KML)
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public List<string> ImageNames
    {
      get
      {
        // Names come out in a fixed order: local, remote, WMS, KML, then WMTS, even though WMTS
        // names are gathered before KML; duplicates are kept.
        string[] imageLocalNames = LocalImageNames();

        //Imágenes remotas
        List<string> imagesSrvNames = new List<string>(RemoteImages.Count);
        // A server named "S1" holding an image "Orto" yields "S1.Orto"; list capacities are sized
        // by provider count only as a starting hint.
        foreach (ImageServer imageServer in RemoteImages)
          foreach (ImageSrv imageSrv in imageServer.ImagesSrv)
            imagesSrvNames.Add(imageServer.Name + "." + imageSrv.Name);


        List<string> imagesWmsNames = new List<string>(WmsImageProviders.Count);
        foreach (WmsImageProvider imageSN in this.WmsImageProviders)
          foreach (WmsImage image in imageSN.Images)
            imagesWmsNames.Add(imageSN.Name + "." + image.Name);
        
	    List<string> imagesWmtsNames = new List<string>(WmtsImageProviders.Count);
	    foreach (WmtsImageProvider imageSN in WmtsImageProviders)
		    foreach (WmtsImage image in imageSN.Images)
			    imagesWmtsNames.Add(imageSN.Name + "." + image.Name);

        List<string> imagesKmlNames = new List<string>(KmlImageProviders.Count);
        foreach (KmlImageProvider imageSN in KmlImageProviders)
          foreach (KmlImage image in imageSN.Images)
            imagesKmlNames.Add(imageSN.Name + "." + image.Name);

        List<string> allNames = new List<string>(imageLocalNames.Length + imagesSrvNames.Count + imagesWmsNames.Count + imagesKmlNames.Count + imagesWmtsNames.Count);
        allNames.AddRange(imageLocalNames);
        allNames.AddRange(imagesSrvNames);
        allNames.AddRange(imagesWmsNames);
        allNames.AddRange(imagesKmlNames);
        allNames.AddRange(imagesWmtsNames);
        return allNames;
      }
    }


    #region métodos públicos para acceso a info
    /// <summary>
    /// Matches against the prefixed names from LocalImageNames, ignoring case and surrounding
    /// spaces, so the tag must carry the prefix: " local.base " matches an image named "Base".
    /// </summary>
    internal bool ContainsLocalImage(string imageTAG)
    {
      string[] imageNames = LocalImageNames();
      foreach (string s in imageNames)
        if (s.ToUpper().Trim().Equals(imageTAG.ToUpper().Trim()))
          return true;
      return false;
    }

    /// <summary>
    /// Unlike the tag lookups, these server checks compare names exactly, so case and spaces must
    /// match.
    /// </summary>
    internal bool IsRemoteServer(string serverName)
    {
      foreach (ImageServer _server in _remoteImages)
        if (_server.Name == serverName)
          return true;

      return false;
    }

    public bool IsKmlServer(string serverName)
    {
      foreach (KmlImageProvider _server in this.KmlImageProviders)
        if (_server.Name == serverName)
          return true;

      return false;
    }

    public bool IsWMTSServer(string serverName)
    {
        foreach (WmtsImageProvider _server in this.WmtsImageProviders)
            if (_server.Name == serverName)
                return true;

        return false;
    }

    internal string GetServerUrl(string imageTAG)
    {
      // The tag is split at every dot and only the first two parts are used: "S1.Orto" looks up
      // server S1 and image Orto, while a tag with no dot throws IndexOutOfRangeException at
      // sn[1].
      string[] sn = imageTAG.Split('.');
      string serverName = sn[0];
      string srvImageName = sn[1];

      // Both names compare case-insensitively after trimming; the first server holding a matching
      // image supplies the URL, and null means no match.
      foreach (ImageServer _server in RemoteImages)
        if (serverName.ToUpper().Trim().Equals(_server.Name.ToUpper().Trim()))
          foreach (ImageSrv imageSrv in _server.ImagesSrv)
            if (srvImageName.ToUpper().Trim().Equals(imageSrv.Name.ToUpper().Trim()))
              return _server.ServerUrl;
      return null;
    }

    internal string[] LocalImageNames()
    {
      // Each entry is "Local." plus the image name, the form that ContainsLocalImage and
      // ImageNames rely on.
      string[] imageNames = new string[_localImages.Count];

      int i = 0;
      foreach (Image imageConfig in _localImages)
        imageNames[i++] = "Local." + imageConfig.Name;

      return imageNames;
    }

    internal Image FindLocalImage(string imageName)
    {
      // Takes the bare name without the "Local." prefix and ignores case but not surrounding
      // spaces; returns the first match or null.
      foreach (Image image in _localImages)
        if (image.Name.ToUpper().Equals(imageName.ToUpper()))
          return image;

      return null;
    }

    /// <summary>
    /// Exact, case-sensitive name match that returns the first provider found or null, as do the
    /// WMTS and KML lookups below.
    /// </summary>
    internal WmsImageProvider FindWmsProvider(string serverName)
    {
      foreach (WmsImageProvider _server in WmsImageProviders)
        if (_server.Name == serverName)
          return _server;
      return null;
    }

	internal WmtsImageProvider FindWmtsProvider(string serverName)
	{
		foreach (WmtsImageProvider _server in WmtsImageProviders)
			if (_server.Name == serverName)
				return _server;
		return null;
	}

    internal KmlImageProvider FindKmlProvider(string serverName)
    {
      foreach (KmlImageProvider _server in KmlImageProviders)
        if (_server.Name == serverName)
          return _server;
      return null;
    }
    #endregion

    private void _dataConfigurationChanged(object sender, DataConfigurationChangedEventArgs e)
    {
      // Adopts the configuration that raised the change as the shared one; a sender that is not a
      // DataConfiguration leaves DataConfig null.
      DataConfig = sender as DataConfiguration;
    }

	}
}
