using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.SilverlightMediaFramework.Player;
using Obnoria.Data;

namespace Obnoria.Controls.Toolbox
{
    [TemplatePart(Name = ElementName.MarkerTitle, Type = typeof(DynamicTextBlock))]
    [TemplatePart(Name = ElementName.MarkerText, Type = typeof(DynamicTextBlock))]
    [TemplatePart(Name = ElementName.MarkerImage, Type = typeof(Image))]
    public class ItemMarkerControl : MarkerControl
    {
        /// <summary>
        /// Template part names
        /// </summary>
        private static class ElementName
        {
            public const string MarkerTitle = "MarkerTitle";
            public const string MarkerText = "MarkerText";
            public const string MarkerImage = "MarkerImage";
        }

        /// <summary>
        /// Reference to DynamicTextBlock element with the "MarkerTitle" template part name.
        /// </summary>
        protected DynamicTextBlock titleElement;
        /// <summary>
        /// Reference to DynamicTextBlock element with the "MarkerText" template part name.
        /// </summary>
        protected DynamicTextBlock textElement;
        /// <summary>
        /// Reference to Image element with the "MarkerImage" template part name.
        /// </summary>
        protected Image imageElement;

        #region Base overrides

        public ItemMarkerControl()
            : base()
        {
            DefaultStyleKey = typeof(ItemMarkerControl);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            //Put all template parts received from the style to the local variable
            titleElement = GetTemplateChild(ElementName.MarkerTitle) as DynamicTextBlock;
            textElement = GetTemplateChild(ElementName.MarkerText) as DynamicTextBlock;
            imageElement = GetTemplateChild(ElementName.MarkerImage) as Image;

            //Create bindings for the elements
            if (titleElement != null)
                BindingUtility.AddBinding(titleElement, DynamicTextBlock.TextProperty, "Item.Title", BindingMode.OneWay);

            if (textElement != null)
                BindingUtility.AddBinding(textElement, DynamicTextBlock.TextProperty, "Item.Text", BindingMode.OneWay);

            if (imageElement != null)
                BindingUtility.AddBinding(imageElement, Image.SourceProperty, "Item.ImageUrl", BindingMode.OneWay, new Converters.UriStringToImageSourceConverter(), null);

        }
        #endregion Base overrides
    }
}
