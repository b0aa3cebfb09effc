/*
 * Lets the user pick a server from a JSON string whose "servers" array holds name/address objects.
 * The constructor turns each entry into a Server item in an ObservableCollection bound to
 * ServerList. A double-click or the Select button copies the chosen item's name and address into
 * public fields and sets Selected, while Cancel clears Selected, so those fields are read after
 * the window closes.
 */
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using cutie;
using System.Collections.ObjectModel;

namespace SyleTia
{
    /// <summary>
    /// Server Browser
    /// </summary>
    public partial class BrowseServersWindow : Window
    {
        public string SelectedName;
        public string SelectedAddress;

        public bool Selected = false;

        /// <summary>
        /// Available Servers
        /// </summary>
        public ObservableCollection<Server> Servers;

        /// <summary>
        /// Server Information Item
        /// </summary>
        public class Server
        {
            public string ServerName { get; set; }
            public string ServerAddress { get; set; }

            public object Tag
            {
                // Returns the item itself, so a binding to Tag hands back the whole Server object.
                get { return this; }
            }
        }

        public BrowseServersWindow(string servers)
        {
            InitializeComponent();

            Servers = new ObservableCollection<Server>();

            if (string.IsNullOrEmpty(servers))
            {
                // With null or empty input the list is never bound, leaving Servers empty and
                // nothing to select.
                return;
            }

            JObject candidates = JObject.Parse(servers);
            JArray candidateServers = (JArray)candidates["servers"];

            foreach (JToken t in candidateServers)
            {
                JObject o = (JObject)t;
                Servers.Add(new Server()
                {
                    ServerName = (string)o["name"],
                    ServerAddress = (string)o["address"]
                });
            }
            ServerList.ItemsSource = Servers;
        }

        private void ServerList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Assumes the sender is a ListBox; a double-click with nothing selected leaves
            // Selected false and the window open.
            ListBox listBox = sender as ListBox;
            Server server = (Server)listBox.SelectedItem;
            if (server != null)
            {
                Selected = true;
                SelectedName = server.ServerName;
                SelectedAddress = server.ServerAddress;
                this.Close();
            }
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Server server = (Server)ServerList.SelectedItem;
            if (server != null)
            {
                Selected = true;
                SelectedName = server.ServerName;
                SelectedAddress = server.ServerAddress;
                this.Close();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Selected = false;
            Close();
        }
    }
}
