/*
 * Manages one Laser window per screen: created on the first SceneOpen, reused afterwards, and
 * closed and discarded when display settings change. The constructor casts Application.Current to
 * App and subscribes SceneRefresh to its event, so it needs the App to exist already.
 */
using Presenter.Hook;
using System.Windows;
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Presenter {
	class VirtualLaser {
		private List<Laser> winList;
		public VirtualLaser() {
			winList = new List<Laser>();
			Presenter.App app = (App)(System.Windows.Application.Current);
			app.SceneRefresh += SceneRefresh;
		}
		public void OnDisplaySettingsChanged(object sender, EventArgs e) {
			foreach (Laser w in winList) {
				w.SceneClose();
				w.Close();
			}
			winList = new List<Laser>();
		}
		public void SceneRefresh(object sender, EventArgs e) {
			foreach (Laser w in winList) {
				w.SceneRefresh(sender, e);
			}
		}
		public void UpdateScale(UInt32 s) {
			foreach (Laser w in winList) {
				w.UpdateScale(s);
			}
		}
		public void SceneClose() {
			foreach (Laser w in winList) {
				w.SceneClose();
			}
		}
		/// <summary>
		/// The range scales with the primary screen's shorter side. On 1920x1080 that side is 1080,
		/// giving 1080×HOLLOW_MIN and 1080×HOLLOW_MAX truncated to integers. With no primary screen
		/// it falls back to 50 and 800.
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
		/// Only newly built windows receive the computed range; reused ones get a null screen and
		/// 0, 0.
		/// </summary>
		public void SceneOpen(Scene s) {
			if (winList.Count > 0) {
				foreach (Laser w in winList) {
					w.SceneOpen(null, 0, 0);
				}
			} else {
				UInt32 min = 0, max = 0;
				GetSpotRange(out min, out max);
				foreach (Screen screen in System.Windows.Forms.Screen.AllScreens) {
					Laser w = new Laser();
					w.SceneOpen(screen, min, max);
					winList.Add(w);
				}
			}
		}
	}
}
