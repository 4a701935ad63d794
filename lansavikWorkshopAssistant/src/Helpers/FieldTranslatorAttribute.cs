/*
 * Attribute that records a translator Type passed in by the constructor.
 */
using System;

namespace lansavik.WorkshopAssistant.Helpers
{
    class FieldTranslatorAttribute : Attribute
    {
        public Type TranslatorType { get; }

        public FieldTranslatorAttribute(Type tTranslatorType)
        {
            TranslatorType = tTranslatorType;
        }
    }
}
