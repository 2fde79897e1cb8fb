/*
 * A mutable row for one matched tag: its image, server, filter pattern, tag name and sampling
 * period. The constructor sets these values, and public setters can change them later. The setters
 * raise no change notification, so bound views do not refresh after an edit.
 */
namespace Velnoza.QuickLoop.UI.FilterFunction
{
    using System;

    internal class TagViewModel
    {
        public TagViewModel(string image, string server, string filter, string tagName, TimeSpan samplingPeriod)
        {
            this.Image = image;
            this.Server = server;
            this.Filter = filter;
            this.TagName = tagName;
            this.SamplingPeriod = samplingPeriod;
        }

        public string Image
        {
            get;
            set;
        }

        public string Server
        {
            get;
            set;
        }

        public string Filter
        {
            get;
            set;
        }

        public string TagName
        {
            get;
            set;
        }

        public TimeSpan SamplingPeriod
        {
            get;
            set;
        }
    }
}
