/*
 * Builds a template label as the prefix in parentheses, then the name, for example "(AB) Roof".
 */
using Field.Service;

namespace Field.Utilities
{
    public static class TaskTemplateExtensions
    {
        public static string GetTemplateNameWithPrefix(this APP_TaskTemplate taskTemplate)
        {
            return "(" + taskTemplate.Prefix + ") " + taskTemplate.Name;
        }
    }
}
