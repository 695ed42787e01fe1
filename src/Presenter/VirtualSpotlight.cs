/*
 * Keeps one Spotlight window per screen and forwards scale, gray, cursor, refresh and close to
 * every window. The constructor subscribes to the application's SceneRefresh event. Windows appear
 * on the first SceneOpen and are reused by later calls. A display settings change closes and drops
 * them, so the next open rebuilds them.
 */
using Presenter.Hook;
using System.Windows;
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Presenter {
	public class VirtualSpotlight {
		private List<Spotlight> winList;
		public VirtualSpotlight() {
			winList = new List<Spotlight>();
			Presenter.App app = (App)(System.Windows.Application.Current);
			app.SceneRefresh += SceneRefresh;
		}
		public void OnDisplaySettingsChanged(object sender, EventArgs e) {
			foreach (Spotlight w in winList) {
				w.SceneClose();
				w.Close();
			}
			winList = new List<Spotlight>();
		}
		public void SceneRefresh(object sender, EventArgs e) {
			foreach (Spotlight w in winList) {
				w.SceneRefresh(sender, e);
			}
		}
		public void UpdateScale(UInt32 s) {
			foreach (Spotlight w in winList) {
				w.UpdateScale(s);
			}
		}
		public void UpdateGray(UInt32 g) {
			foreach (Spotlight w in winList) {
				w.UpdateGray(g);
			}
		}
		public void UpdateCursor(Boolean enable) {
			foreach (Spotlight w in winList) {
				w.UpdateCursor(enable);
			}
		}
		public void SceneClose() {
			foreach (Spotlight w in winList) {
				w.SceneClose();
			}
		}
		/// <summary>
		/// The base length is the primary screen's shorter side; 2560x1440 gives 1440, which is
		/// multiplied by HOLLOW_MIN and HOLLOW_MAX and truncated. When no screen is primary, 50 and
		/// 800 are used.
		/// </summary>
		public void GetSpotRange(out UInt32 min, out UInt32 max) {
			foreach (Screen screen in System.Windows.Forms.Screen.AllScreens) {
				if (screen.Primary) {
					double len = screen.Bounds.Width > screen.Bounds.Height ? screen.Bounds.Height : screen.Bounds.Width;
					min = (UInt32)(len * LocalConfig.HOLLOW_MIN);
					max = (UInt32)(len * LocalConfig.HOLLOW_MAX);
					return;
				}
			}
			min = 50;
			max = 800;
		}
		/// <summary>
		/// Reused windows get a null screen and 0, 0 instead of a fresh range.
		/// </summary>
		public void SceneOpen(Scene s) {
			if (winList.Count > 0) {
				foreach (Spotlight w in winList) {
					w.SceneOpen(null, 0, 0);
				}
			} else {
				UInt32 min=0, max=0;
				GetSpotRange(out min, out max);
				foreach (Screen screen in System.Windows.Forms.Screen.AllScreens) {
					Spotlight w = new Spotlight();
					w.SceneOpen(screen, min, max);
					winList.Add(w);
				}
			}
		}
	}
}
