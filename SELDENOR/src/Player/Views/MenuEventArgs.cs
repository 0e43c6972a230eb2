/*
 * Carries a menu event's type and, optionally, the channel asset it concerns; the one-argument
 * constructor leaves Asset null, and both properties stay settable afterward.
 */
using System;
using SELDENOR.Player.Model.Epg;

namespace SELDENOR.Player.Views {
    public class MenuEventArgs {
        public enum EVENT_TYPE {
            MENU_SELECTED
        }

        public EVENT_TYPE Type {
            get;
            set;
        }

        public ChannelAsset Asset {
            get;
            set;
        }

        public MenuEventArgs(EVENT_TYPE type) {
            Type = type;
        }

        public MenuEventArgs(EVENT_TYPE type, ChannelAsset asset) {
            Type = type;
            Asset = asset;
        }
    }
}
