/*
 * Keeps one Dark window per screen and sends each scene command to every window. Windows are
 * created on the first SceneOpen and reused after that. A display settings change closes and drops
 * them, so the next SceneOpen builds a fresh set for the current screens.
 */
using Presenter.Hook;
using System.Windows;
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Presenter {
	class VirtualDark {
		private List<Dark> winList;
		private SHOW_MODE showMode;
		public VirtualDark() {
			winList = new List<Dark>();
			showMode = SHOW_MODE.SHOWMODE_NONE;
		}
		public void OnDisplaySettingsChanged(object sender, EventArgs e) {
			foreach (Dark w in winList) {
				w.SceneClose();
				w.Close();
			}
			winList = new List<Dark>();
		}
		public void SceneRefresh(object sender, EventArgs e) {
			foreach (Dark w in winList) {
				w.SceneRefresh(sender, e);
			}
		}
		public void UpdateQrCode() {
			foreach (Dark w in winList) {
				w.UpdateQrCode(false);
			}
		}
		public void SceneClose() {
			foreach (Dark w in winList) {
				w.SceneClose();
			}
		}
		
		/// <summary>
		/// Reused windows get a null screen instead of a new one. The stored QR show mode is pushed
		/// before each open, so SetQrCodeShowMode only takes effect on the next SceneOpen.
		/// </summary>
		public void SceneOpen(Boolean immediately, Boolean screenTimer) {
			if (winList.Count > 0) {
				foreach (Dark w in winList) {
                    w.SetQrCodeShowMode(showMode);
                    w.SceneOpen(null, immediately, screenTimer);
				}
			} else {
				foreach (Screen screen in System.Windows.Forms.Screen.AllScreens) {
					Dark w = new Dark();
                    w.SetQrCodeShowMode(showMode);
                    w.SceneOpen(screen, immediately, screenTimer);
					winList.Add(w);
				}
			}
		}

        public void SetQrCodeShowMode(SHOW_MODE mode) {
            showMode = mode;
        }
    }
}
