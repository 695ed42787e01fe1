using System;

namespace Presenter.Updater
{
    internal class UpdaterEventArgs : EventArgs
    {
        public UpdaterEventArgs(UpdaterEvent ev, int percent)
        {
            Event = ev;
            Percent = percent;
        }

        public UpdaterEvent Event { get; private set; }

        // 下载进度 (0 ~ 100)
        public int Percent { get; private set; }
    }
}
