using System;


namespace SolviZa
{
    /// <summary>
    /// The MapStyleSheet class is a container for MapStyle objects. 
    /// </summary>
    public class MapStyleSheet : StyleSheet
    {
        /// <summary>
        /// Apply the preference to the given layer.
        /// </summary>
        /// <term>Remarks</term>
        /// This applies the saved settings in the preference to the given layer, replacing the settings that
        /// were already in that layer.
        /// <br /><br />
        /// By default, preference are replaced.  <br />
        /// For example, if the first call to apply preference looks like this:<br />
        /// style->apply(layer, "DEFAULT");<br/>
        /// that would replace the settings in that layer.
        /// <br /><br />
        /// The second call to apply preferences to the same layer accumulates. <br />
        /// For example, if the second call to apply preferences to the same layer looks like this:<br />
        /// style->apply(layer, "DEFAULT", PreferenceManager.APPLY_MODE_APPEND);<br />
        /// that would only affect areas already being displayed in the layer that are visible 
        /// using the current display settings.  It would be as if the user had clicked in terrain, coastline, and
        /// maritime boundaries by hand.
        unsafe public void apply(MapLayer layer, StyleSheet.ApplyMode mode)
        {
            // Only the two defined modes are handled. Any other value silently skips the apply,
            // but GC.KeepAlive still runs.
            switch (mode)
            {
                case StyleSheet.ApplyMode.ApplyMode_Append:
					// The managed mode is mapped to its native counterpart one case at a time, not
					// by casting.
					InterMAPhicsCPP.MapStyleSheet_MapStyleSheet_apply ((InterMAPhics.MapStyleSheet*)getNativeObject (), (InterMAPhics.MapLayer*) layer.getNativeObject(), InterMAPhics.StyleSheet.ApplyMode.ApplyMode_Append);
                    break;
                case StyleSheet.ApplyMode.ApplyMode_Replace:
					InterMAPhicsCPP.MapStyleSheet_MapStyleSheet_apply ((InterMAPhics.MapStyleSheet*)getNativeObject (), (InterMAPhics.MapLayer*) layer.getNativeObject(), InterMAPhics.StyleSheet.ApplyMode.ApplyMode_Replace);
                    break;
            }

            // Only this wrapper is kept alive. The layer is used only as the argument of the
            // native call.
            GC.KeepAlive(this);
        }
		/// <summary>
		/// Apply the preference to the given map presentation.
		/// </summary>
		/// <term>Remarks</term>
		/// This applies the saved settings in the preference to the map presentation.
        /// <br />
		/// By default, preference are replaced.<br /> 
		/// For example, if the first call to apply preference looks like this:<br />
		/// style->apply(presentation, "DEFAULT");<br />
		/// that would replace the settings in that presentation.<br/>
		/// <br /></br> 
		/// The second call to apply preferences to the same presentation accumulates. For example, 
		/// if the second call to apply preferences to the same presentation looks like this:<br />
		/// style->apply(presentation, "DEFAULT", PreferenceManager.APPLY_MODE_APPEND);<br />
		/// that would only affect areas already being displayed in the presentation that are visible 
		/// using the current display settings. It would be as if the user had clicked in terrain, coastline, and
		/// maritime boundaries by hand.
		unsafe public void apply(MapPresentation presentation, StyleSheet.ApplyMode mode)
        {
            // The same switch as the layer overload, here for a MapPresentation.
            switch (mode)
            {
                case StyleSheet.ApplyMode.ApplyMode_Append:
					InterMAPhicsCPP.MapStyleSheet_MapStyleSheet_apply ((InterMAPhics.MapStyleSheet*)getNativeObject(), (InterMAPhics.MapPresentation*) presentation.getNativeObject(), InterMAPhics.StyleSheet.ApplyMode.ApplyMode_Append);
                    break;
                case StyleSheet.ApplyMode.ApplyMode_Replace:
					InterMAPhicsCPP.MapStyleSheet_MapStyleSheet_apply ((InterMAPhics.MapStyleSheet*)getNativeObject (), (InterMAPhics.MapPresentation*) presentation.getNativeObject (), InterMAPhics.StyleSheet.ApplyMode.ApplyMode_Replace);
                    break;
            }

            GC.KeepAlive(this);
        }
		/// <summary>
		/// Apply the preference to the given group.
		/// </summary>
		/// <term>Remarks</term>
		/// This applies the saved settings in the preference to the given group, replacing the settings that
		/// were already in that group.
		/// <br /><br />
        /// By default, preference are replaced.<br /> 
		/// For example, if the first call to apply preference looks like this:<br />
		/// style->apply(group, "DEFAULT");<br />
		/// that would replace the settings in that group.
		/// <br /><br />
        /// The second call to apply preferences to the same group accumulates. For example if the 
        /// second call to apply preferences to the same group looks like this:<br />
		/// style->apply(group, "DEFAULT", PreferenceManager.APPLY_MODE_APPEND);<br />
		/// that would only affect areas already being displayed in the group that are visible using the current display settings.
        /// It would be as if the user had clicked in terrain, coastline, and maritime boundaries by hand.
		unsafe public void apply(MapGroup group, StyleSheet.ApplyMode mode)
        {
            // The same switch as the layer overload, here for a MapGroup.
            switch (mode)
            {
                case StyleSheet.ApplyMode.ApplyMode_Append:
					InterMAPhicsCPP.MapStyleSheet_MapStyleSheet_apply ((InterMAPhics.MapStyleSheet*)getNativeObject(), (InterMAPhics.MapGroup*) group.getNativeObject(), InterMAPhics.StyleSheet.ApplyMode.ApplyMode_Append);
                    break;
                case StyleSheet.ApplyMode.ApplyMode_Replace:
					InterMAPhicsCPP.MapStyleSheet_MapStyleSheet_apply ((InterMAPhics.MapStyleSheet*)getNativeObject (), (InterMAPhics.MapGroup*) group.getNativeObject (), InterMAPhics.StyleSheet.ApplyMode.ApplyMode_Replace);
                    break;
            }

            GC.KeepAlive(this);
        }
		/// <summary>
		/// Apply the preference to the given map.
		/// </summary>
		/// <term>Remarks</term>
		/// This applies the saved settings in the preference to the given map, replacing the settings that
		/// were already in that map.
		/// <br /><br />
        /// By default, preference are replaced.<br /> 
		/// For example, if the first call to apply preference looks like this:<br />
		/// style->apply(map, "DEFAULT");<br />
		/// that would replace the settings in that map.
		/// <br /><br />
		/// The second call to apply preferences to the same map accumulates. For example, if the second
		/// call to apply preferences to the same map looks like this:<br />
		/// style->apply(map, "DEFAULT", PreferenceManager.APPLY_MODE_APPEND);<br />
		/// that would only affect areas already being displayed in the map layer that are visible using the 
		/// current display settings. It would be as if the user had clicked in terrain, coastline, and maritime boundaries by hand.
		unsafe public void apply(Map map, StyleSheet.ApplyMode mode)
        {
            // The same switch as the layer overload, here for a Map.
            switch (mode)
            {
                case StyleSheet.ApplyMode.ApplyMode_Append:
					InterMAPhicsCPP.MapStyleSheet_MapStyleSheet_apply ((InterMAPhics.MapStyleSheet*)getNativeObject(), (InterMAPhics.Map*) map.getNativeObject(), InterMAPhics.StyleSheet.ApplyMode.ApplyMode_Append);
                    break;
                case StyleSheet.ApplyMode.ApplyMode_Replace:
					InterMAPhicsCPP.MapStyleSheet_MapStyleSheet_apply ((InterMAPhics.MapStyleSheet*)getNativeObject(), (InterMAPhics.Map*) map.getNativeObject(), InterMAPhics.StyleSheet.ApplyMode.ApplyMode_Replace);
                    break;
            }

            GC.KeepAlive(this);
        }

		/// <summary>
		/// Add a style to the stylesheet.
		/// </summary>
		/// <remarks>
		/// This method will add a style to the stylesheet but not change the user interface's
		/// display thereby leaving it to the user to decide whether or not to apply this 
		/// stylesheet.
		/// </remarks>
		/// <param name="style">The style to add.</param>
		unsafe public void add(MapStyle style)
        {
			// Adding a style changes no display until apply is called.
			InterMAPhicsCPP.MapStyleSheet_MapStyleSheet_add ((InterMAPhics.MapStyleSheet*)getNativeObject(), (InterMAPhics.MapStyle*) style.getNativeObject());

            GC.KeepAlive(this);
        }

		unsafe internal new InterMAPhics.MapStyleSheet* getNativeObject()
		{
			// Casting to BaseObject skips StyleSheet's hiding accessor and reaches the base
			// pointer directly.
			return (InterMAPhics.MapStyleSheet*)(((BaseObject)this).getNativeObject());
		}

	} // public class MapStyleSheet : StyleSheet
}
