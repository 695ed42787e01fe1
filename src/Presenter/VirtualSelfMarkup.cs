/*
 * Keeps one SelfMarkup window per screen, created on the first SceneOpen and reused afterwards. It
 * relays open, close and key events to every window and tracks whether the markup scene is open in
 * isOpen. A display settings change closes and discards the windows.
 */
using Presenter.Hook;
using System.Windows;
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Presenter {
	class VirtualSelfMarkup {
        private List<SelfMarkup> winList;
        public Boolean isOpen { get; set; }
		public VirtualSelfMarkup() {
			winList = new List<SelfMarkup>();
		}
		public void OnDisplaySettingsChanged(object sender, EventArgs e) {
			foreach (SelfMarkup w in winList) {
				w.SceneClose();
				w.Close();
			}
			winList = new List<SelfMarkup>();
		}
		public void DrawLine(object sender, EventArgs e) {
			foreach (SelfMarkup w in winList) {
			}
		}
		/// <summary>
		/// Every window is closed, but only the last window's result is returned; with no windows
		/// it returns false.
		/// </summary>
		public Boolean SceneClose() {
            Boolean ret = false;
			foreach (SelfMarkup w in winList) {
				ret = w.SceneClose();
			}
            isOpen = false;
            return ret;
		}
        /// <summary>
        /// Every window sees the key, and the last window's answer is the one returned; with no
        /// windows it returns false.
        /// </summary>
        public Boolean Keydown(KeyboardHook.VKeys key) {
            Boolean ret = false;
            foreach (SelfMarkup w in winList) {
                ret = w.Keydown(key);
            }
            return ret;
        }
        public void HaveKeyup() {
            foreach (SelfMarkup w in winList) {
                w.HaveKeyup();
            }
        }
        public void SceneOpen(uint wparam, uint lparam) {
			if (winList.Count > 0) {
				foreach (SelfMarkup w in winList) {
                    w.SceneOpen(null, wparam, lparam);
                }
                isOpen = true;
			} else {
				foreach (Screen screen in System.Windows.Forms.Screen.AllScreens) {
					SelfMarkup w = new SelfMarkup();
                    w.SceneOpen(screen, wparam, lparam);
					winList.Add(w);
                    isOpen = true;
				}
			}
		}
	}
}
