// Stand-in for the maker's Ash_Lang2 translation library: text lookup and live-translated properties.
using System;
using System.Windows;

namespace Ash_Lang2.Interop
{
    public static class Lang
    {
        /// <summary>
        /// The current language's text for the id, else the default text.
        /// </summary>
        public static string _(string sId, string sDefault)
        {
            return AshLangManager.GetText(sId) ?? sDefault;
        }

        /// <summary>
        /// Sets the property of the target to the text now and again whenever the language changes.
        /// </summary>
        public static TranslationObject _to(string sId, string sDefault, DependencyObject target, DependencyProperty property)
        {
            return new TranslationObject(sId, sDefault, target, property);
        }
    }

    /// <summary>
    /// A translated text bound to one property of one object; ToString() is the current text.
    /// </summary>
    public class TranslationObject
    {
        private readonly string m_sId;
        private readonly string m_sDefault;
        private readonly WeakReference m_Target;
        private readonly DependencyProperty m_Property;

        internal TranslationObject(string sId, string sDefault, DependencyObject target, DependencyProperty property)
        {
            m_sId = sId;
            m_sDefault = sDefault;
            m_Target = new WeakReference(target);
            m_Property = property;
            AshLangManager.LanguageChanged += onLanguageChanged;
            onLanguageChanged();
        }

        private void onLanguageChanged()
        {
            DependencyObject target = m_Target.Target as DependencyObject;
            if (target == null)
            {
                AshLangManager.LanguageChanged -= onLanguageChanged;
                return;
            }
            if (m_Property != null)
            {
                target.SetValue(m_Property, ToString());
            }
        }

        public override string ToString()
        {
            return Lang._(m_sId, m_sDefault);
        }
    }
}
