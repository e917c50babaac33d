using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using JaldeMex.Omega.Common.Toolkit;

namespace JaldeMex.Omega.UI.Design.Controls.ProductParameter.MultitouchPreview
{
    /// <summary>
    /// One screen of the preview and the node of a screen tree, linked through ParentScreen and
    /// SubScreens. The properties are plain auto-properties, so assigning one raises no change
    /// notification by itself.
    /// </summary>
    public class MultitouchScreen : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Icona top left
        /// </summary>
        public MultitouchChannelRender TopLeftIcon { get; set; }

        /// <summary>
        /// Icona top right
        /// </summary>
        public MultitouchChannelRender TopRightIcon { get; set; }

        /// <summary>
        /// Icona bottom right
        /// </summary>
        public MultitouchChannelRender BottomRightIcom { get; set; }

        /// <summary>
        /// Icona bottom left
        /// </summary>
        public MultitouchChannelRender BottomLeftIcon { get; set; }

        /// <summary>
        /// Icona middle left
        /// </summary>
        public MultitouchChannelRender MiddleLeftIcon { get; set; }

        /// <summary>
        /// Icona middle right
        /// </summary>
        public MultitouchChannelRender MiddleRightIcon { get; set; }

        /// <summary>
        /// Icona Center
        /// </summary>
        public MultitouchChannelRender CenterIcon { get; set; }

        /// <summary>
        /// Icona top middle
        /// </summary>
        public MultitouchChannelRender TopMiddleIcon { get; set; }

        /// <summary>
        /// Icona bottom middle
        /// </summary>
        public MultitouchChannelRender BottomMiddleIcon { get; set; }

        /// <summary>
        /// Immagine di background del pannello verticale sinistro
        /// </summary>
        public ImageSource VerticalLeftBackground { get; set; }

        /// <summary>
        /// Immagine di background del pannello verticale centrale
        /// </summary>
        public ImageSource VerticalMiddleBackground { get; set; }

        /// <summary>
        /// Immagine di background del pannello verticale destro
        /// </summary>
        public ImageSource VerticalRightBackground { get; set; }

        /// <summary>
        /// Immagine di background del pannello circolare centrale
        /// </summary>
        public ImageSource CircleMiddleBackground { get; set; }

        public string Id { get; set; }
        public string Name { get; set; }
        public Multitouch.ScreenType ScreenType { get; set; }
        /// <summary>
        /// Non-null on a new instance because the constructor fills it, but the public setter can
        /// still replace it with null.
        /// </summary>
        public List<MultitouchChannel> Channels { get; set; }
        public Multitouch.ScreenButtonPositionExt ButtonPositionExt { get; set; }
        public MultitouchScreen ParentScreen { get; set; }
        /// <summary>
        /// Not created by the constructor, so it stays null until assigned. Once set, adding or
        /// removing sub-screens notifies bound views, unlike replacing the whole collection.
        /// </summary>
        public ObservableCollection<MultitouchScreen> SubScreens { get; set; }

        /// <summary>
        /// Se valorizzata a TRUE non visualizza la pagina di preview e visualizza un messaggio
        /// </summary>
        public bool NoPreviewAvailable { get; set; }

        /// <summary>
        /// Path dell'immagine della scena targata in alto
        /// </summary>
        public string TopScene { get; set; }

        /// <summary>
        /// Path dell'immagine della scena targata in mezzo
        /// </summary>
        public string MiddleScene{ get; set; }

        /// <summary>
        /// Path dell'immagine della scena targata in basso
        /// </summary>
        public string BottomScene { get; set; }

        /// <summary>
        /// Only Channels is initialised here; icons, backgrounds, scenes, ParentScreen and
        /// SubScreens all start null.
        /// </summary>
        public MultitouchScreen()
        {
            Channels = new List<MultitouchChannel>();
        }
    }
}
