// Stand-in for Unity UI Extensions' TextPic (UnityEngine.UI.Extensions): a Text whose `<a href=URL>label</a>`
// tags become links. OutputText is the text with each tag replaced by its label (what would be drawn);
// the links' URLs are read again by Reset_m_HrefInfos and whenever the text changes. Nothing is laid
// out, so a click cannot be placed on a glyph: a click on the text opens its first link (onHrefClick
// with the URL). Reset_m_HrefInfos and OutputText are not in
// the published library; they are written from the game's calls.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    public class TextPic : Text, IPointerClickHandler
    {
        [Serializable]
        public class HrefClickEvent : UnityEvent<string>
        {
        }

        private class HrefInfo
        {
            public string Url;
        }

        private static readonly Regex HrefRegex = new Regex(@"<a href=([^>\n]+)>(.*?)</a>", RegexOptions.Singleline);

        [SerializeField] private HrefClickEvent m_OnHrefClick = new HrefClickEvent();

        private readonly List<HrefInfo> _hrefInfos = new List<HrefInfo>();
        [NonSerialized] private string _parsedText;
        [NonSerialized] private string _outputText = "";

        public HrefClickEvent onHrefClick
        {
            get => m_OnHrefClick;
            set => m_OnHrefClick = value;
        }

        public string OutputText
        {
            get
            {
                EnsureParsed();
                return _outputText;
            }
        }

        public override string text
        {
            get => base.text;
            set
            {
                base.text = value;
                EnsureParsed();
            }
        }

        public void Reset_m_HrefInfos()
        {
            _parsedText = null;
            EnsureParsed();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            EnsureParsed();
            if (_hrefInfos.Count > 0)
            {
                m_OnHrefClick.Invoke(_hrefInfos[0].Url);
            }
        }

        private void EnsureParsed()
        {
            string source = base.text ?? "";
            if (source == _parsedText)
            {
                return;
            }
            _parsedText = source;
            _hrefInfos.Clear();

            var output = new StringBuilder();
            int index = 0;
            foreach (Match match in HrefRegex.Matches(source))
            {
                output.Append(source, index, match.Index - index);
                string label = match.Groups[2].Value;
                _hrefInfos.Add(new HrefInfo
                {
                    Url = match.Groups[1].Value.Trim().Trim('"', '\'')
                });
                output.Append(label);
                index = match.Index + match.Length;
            }
            output.Append(source, index, source.Length - index);
            _outputText = output.ToString();
        }
    }
}
