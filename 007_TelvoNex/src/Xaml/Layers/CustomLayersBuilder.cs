/*
 * Adds an extra decoration layer to the rich-text editor. The builder's three flags decide what
 * NsAnotationUILayer highlights, and the media path is passed along for its image checks. The
 * layer goes right after the default highlight decoration layer, and only when at least one flag
 * is set.
 */
using Telerik.Windows.Documents.UI.Extensibility;
using Telerik.Windows.Documents.UI.Layers;


namespace TelvoNex.Xaml.Layers
{
    [CustomUILayersBuilderAttribute]
    public class CustomLayersBuilder : UILayersBuilder
    {
        public bool CommentAnotationLayer { get; set; }

        public bool KeywordAnotationLayer { get; set; }
        public bool BadImagesLayer { get; set; }
        public string DocumentMediaPath { get; set; }

        protected override void BuildUILayersOverride(
            Telerik.Windows.Documents.UI.IUILayerContainer uiLayerContainer)
        {
            if (KeywordAnotationLayer || CommentAnotationLayer || BadImagesLayer)
            {

                uiLayerContainer.UILayers.AddAfter(
                    DefaultUILayers.HighlightDecoration,
                    (IUILayer)new NsAnotationUILayer(DocumentMediaPath, BadImagesLayer, CommentAnotationLayer, KeywordAnotationLayer));
            }
        }
    }
}
