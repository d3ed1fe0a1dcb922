/*
 * Starts System.Diagnostics activities for a named source and tags them with a category,
 * caller-supplied parameters and project defaults read from an ICurrent service. Each Add method
 * resolves a cached ActivitySource, starts an activity (null when nothing listens), sets tags
 * through null-conditional calls and calls AddDefaultsTags. Any exception is rethrown as
 * InvalidOperationException whose message begins with a StringTable prefix and whose inner
 * exception is the original. Callers receive the started activity and are responsible for stopping
 * or disposing it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Strings;

namespace OBRIVIA
{
    public class Tracer
    {
        /// <summary>
        /// Shared across threads and calls; holds one ActivitySource per name for the process
        /// lifetime, and entries are never removed.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ActivitySource> ActivitySources = new ConcurrentDictionary<string, ActivitySource>();

        private static ActivitySource GetActivitySource(string Source)
        {
            // A null key would make ConcurrentDictionary throw, so null skips the cache;
            // ActivitySource rejects a null name, so that path ends in the wrapped exception.
            // Under contention GetOrAdd may run the factory twice, but only one instance is
            // stored.
            return Source == null ? CreateActivitySource(Source) : ActivitySources.GetOrAdd(Source, CreateActivitySource);
        }

        public static ActivitySource CreateActivitySource(string Source)
        {
            try
            {
                return new ActivitySource(Source);
            }
            catch (Exception Ex)
            {
                throw new InvalidOperationException(StringTable.GetActivitySourceErrorPrefix() + Ex.Message, Ex);
            }
        }
        public static Activity AddActivityController(string Source, string ActivityName, string ActivityCategory, string Controller, IDictionary<string, object> Parameters)
        {
            ActivitySource TmpActivitySource = GetActivitySource(Source);
            try
            {
                // StartActivity returns null when no listener samples this source, which is why
                // every later tag call uses ?.
                Activity TmpActivity = TmpActivitySource.StartActivity(ActivityName);
                TmpActivity?.SetTag(StringTable.GetCategoryTagKey(), ActivityCategory);
                //Concatenate Telemetry

                AddDefaultsTags(TmpActivity);

                TmpActivity?.SetTag(StringTable.GetControllerTagKey(), Controller);
                // A null Parameters throws inside the try and is rewrapped; values are stored as
                // object tags without conversion.
                foreach (var p in Parameters)
                {
                    TmpActivity?.SetTag(p.Key, p.Value);
                }

                return TmpActivity;
            }
            catch (Exception Ex)
            {
                throw new InvalidOperationException(StringTable.GetActivityErrorPrefix() + Ex.Message, Ex);
            }
        }
        public static Activity AddActivityFunctionDebug(string Source,string ActivityName,string ActivityCategory, ParameterInfo[] Parameters, object[] ParametersValues)
        {
            ActivitySource TmpActivitySource = GetActivitySource(Source);
            try
            {
                Activity Activity = TmpActivitySource.StartActivity(ActivityName);
                Activity?.SetTag(StringTable.GetCategoryTagKey(), ActivityCategory);

                //Concatenate Telemetry
                AddDefaultsTags(Activity);

                int counter = 0;
                foreach (var item in Parameters)
                {
                    // Values are matched by position: names a,b with values {1,"x"} give tags a=1
                    // and b="x". A shorter ParametersValues throws IndexOutOfRangeException, which
                    // is wrapped; extra values are ignored.
                    Activity?.SetTag(item.Name, ParametersValues[counter]);
                    counter++;
                }

                return Activity;
            }
            catch (Exception Ex)
            {
                throw new InvalidOperationException(StringTable.GetFunctionDebugErrorPrefix() + Ex.Message, Ex);
            }
        }

        public static Activity AddActivityFunctionTelemetry(string Source, string ActivityCategory, ParameterInfo[] Parameters, object[] ParametersValues)
        {
            ActivitySource TmpActivitySource = GetActivitySource(Source);
            try
            {
                // The category becomes the activity name, and no separate category tag is set
                // here.
                Activity Activity = TmpActivitySource.StartActivity(ActivityCategory);

                //Concatenate Telemetry
                AddDefaultsTags(Activity);

                int counter = 0;
                foreach (var item in Parameters)
                {
                    Activity?.SetTag(item.Name, ParametersValues[counter]);
                    counter++;
                }

                return Activity;
            }
            catch (Exception Ex)
            {
                // Uses the same message prefix as AddActivityFunctionDebug.
                throw new InvalidOperationException(StringTable.GetFunctionDebugErrorPrefix() + Ex.Message, Ex);
            }
        }
        public static Activity AddDefaultsTags(Activity Activity)
        {
            try
            {
                // If no ICurrent is registered, Current is null and the next line throws, which is
                // wrapped below.
                ICurrent Current = (ICurrent)ServiceProvider.Provider.GetService(typeof(ICurrent));

                Activity?.SetTag(StringTable.GetProjectNameTagKey(), Current.getCurrentProjectName());
                // Project name is always tagged; the remaining tags depend on a non-null license.
                // The getters run even when Activity is null.
                if (Current.LGetCurrentLicense() != null)
                {
                    Activity?.SetTag(StringTable.GetLicenseTagKey(), Current.LGetCurrentLicense());
                    Activity?.SetTag(StringTable.GetObriviaVersionTagKey(), Current.getCurrentObriviaVersion());
                    // The product name is lowercased before every occurrence of the suffix is
                    // removed, so a lowercase suffix matches any casing; a null product throws and
                    // is wrapped.
                    Activity?.SetTag(StringTable.GetProductTagKey(), Current.LGetCurrentProduct().ToLower().Replace(StringTable.GetProductSuffix(), string.Empty));
                    Activity?.SetTag(StringTable.GetProductVersionTagKey(), Current.getCurrentProductVersion());
                    Activity?.SetTag(StringTable.GetUsernameTagKey(), Current.Username == null ? string.Empty : Current.Username);
                }
                return Activity;
            }
            catch (Exception Ex)
            {
                // When reached from an Add method's try block, this exception is wrapped again, so
                // its message carries both prefixes.
                throw new InvalidOperationException(StringTable.GetDefaultsErrorPrefix() + Ex.Message, Ex);
            }
        }
    }
}
