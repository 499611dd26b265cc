using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTor.Views.Support
{
    public partial class ChatSupport
    {
        private ListView ChatList;
        private Entry chatTextInput;

        private void InitializeComponent()
        {
            this.LoadFromXaml(typeof(ChatSupport));
            ChatList = this.FindByName<ListView>("ChatList");
            chatTextInput = this.FindByName<Entry>("chatTextInput");
        }
    }
}
