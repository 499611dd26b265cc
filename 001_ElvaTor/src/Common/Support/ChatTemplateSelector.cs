/*
 * Chooses how each support chat entry looks: user messages as right-aligned blue bubbles,
 * everything else as left-aligned grey ones. The two templates are built once in the constructor,
 * and the same two instances are returned for every item. Each template builds a cell whose labels
 * bind to Message and CreatedOn, with the time text produced by DateTimeFormatConverter, so a
 * default CreatedOn shows "-".
 */
using ElvaTor.Converter;
using ElvaTor.OrdersApi;
using Xamarin.Forms;

namespace ElvaTor.Common.Support
{
    public class ChatTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate UserMessageTemplate;
        readonly DataTemplate SupportMessageTemplate;

        public ChatTemplateSelector()
        {
            UserMessageTemplate = CreateTemplate(LayoutOptions.End, Color.FromHex("#0583e5"), Color.White);
            SupportMessageTemplate = CreateTemplate(LayoutOptions.Start, Color.FromHex("#E6E6E6"), Color.Black);
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Any item that is not a SupportMessage, including null, also gets the support-side
            // template.
            return item is SupportMessage message && message.MessageSide == SupportMessageSide.User ? UserMessageTemplate : SupportMessageTemplate;
        }

        static DataTemplate CreateTemplate(LayoutOptions side, Color background, Color textColor)
        {
            // The factory runs per cell, so each cell gets fresh labels while the bindings resolve
            // against that cell's own item.
            return new DataTemplate(() =>
            {
                var labelMessage = new Label
                {
                    TextColor = textColor,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                labelMessage.SetBinding(Label.TextProperty, "Message");

                var labelTime = new Label
                {
                    TextColor = textColor,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                };
                labelTime.SetBinding(Label.TextProperty, new Binding("CreatedOn", converter: new DateTimeFormatConverter()));

                // Rotation 180 turns each bubble upside down; it reads upright only inside a list
                // that is itself rotated 180 degrees.
                return new ViewCell
                {
                    View = new Frame
                    {
                        HorizontalOptions = side,
                        BackgroundColor = background,
                        Padding = new Thickness(10, 5),
                        Margin = new Thickness(10, 5),
                        Rotation = 180,
                        Content = new StackLayout
                        {
                            Children = { labelMessage, labelTime }
                        }
                    }
                };
            });
        }
    }
}
