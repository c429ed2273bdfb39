/*
 * Carries one media record: id, title, file path, media type and two usage flags, the shape
 * MediaItem's constructor reads. ImagePath must parse as an absolute URI for MediaItem to load a
 * picture. A new record starts marked as used, not used in an older version, with its private
 * timestamp at DateTime.MinValue.
 */
using System;
using SOLVALIN.MediaWork;

namespace BrireVia.Classes
{
    public class ViewMediaData
    {
        private int _id;
        private string _imageTitle;
        private string _imagePath;
        private ViewMediaDataType _type;
        private bool _isUsed;
        private bool _isUsedInOlderVersion;
        /// <summary>
        /// Only the constructor writes this and nothing outside the class can read it.
        /// </summary>
        private DateTime _timeStamp;

        public ViewMediaData()
        {
            TimeStamp = new DateTime();
            // New records default to used; callers must clear this explicitly for unused media.
            IsUsed = true;
            IsUsedInOlderVersion = false;
        }

        public int Id
        {
            get => _id;
            set => _id = value;
        }

        public string ImageTitle
        {
            get => _imageTitle;
            set => _imageTitle = value;
        }

        public string ImagePath
        {
            get => _imagePath;
            set => _imagePath = value;
        }

        public ViewMediaDataType Type
        {
            get => _type;
            set => _type = value;
        }

        public bool IsUsed
        {
            get => _isUsed;
            set => _isUsed = value;
        }

        public bool IsUsedInOlderVersion
        {
            get => _isUsedInOlderVersion;
            set => _isUsedInOlderVersion = value;
        }

        /// <summary>
        /// Private, so it adds nothing to the public shape the record exposes.
        /// </summary>
        private DateTime TimeStamp
        {
            get => _timeStamp;
            set => _timeStamp = value;
        }
    }
}
