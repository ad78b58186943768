using System.Collections;
using Bratetia.Image;
using Bratetia.Image.WMS;
using Xunit;

namespace Tests.BratetiaImage
{
    public class ImageConfigurationTests
    {
        [Fact]
        public void ImageNamesListEveryImageUnderItsServer()
        {
            ImageConfiguration cfg = new ImageConfiguration();
            Image orto = new Image();
            orto.Name = " orto ";
            cfg.LocalImages.Add(orto);
            ImageServer iis = new ImageServer();
            iis.Name = "IIS";
            ImageSrv pnoa = new ImageSrv();
            pnoa.Name = "pnoa";
            ((IList)iis.ImagesSrv).Add(pnoa);
            ((IList)cfg.RemoteImages).Add(iis);
            WmsImageProvider wms = new WmsImageProvider();
            wms.Name = "Catastro";
            WmsImage parcels = new WmsImage();
            parcels.Name = "Parcelas";
            ((IList)wms.Images).Add(parcels);
            ((IList)cfg.WmsImageProviders).Add(wms);

            // Each name is server.image in the order local, remote, WMS. Local and remote names
            // are trimmed and upper-cased (" orto " becomes ORTO), while WMS names keep their
            // case.
            Assert.Equal(new[] { "Local.ORTO", "IIS.PNOA", "Catastro.Parcelas" }, cfg.ImageNames);
        }
    }
}
