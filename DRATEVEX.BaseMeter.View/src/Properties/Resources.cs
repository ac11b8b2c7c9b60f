using System.Resources;

namespace DRATEVEX.BaseMeter.View.Properties
{
    /// <summary>
    /// The texts of Resources.resx that the code reads by name; the others are looked up by key.
    /// </summary>
    public static class Resources
    {
        public static ResourceManager ResourceManager { get; } = new ResourceManager("DRATEVEX.BaseMeter.View.Properties.Resources", typeof(Resources).Assembly);

        public static string Label_On => ResourceManager.GetString(nameof(Label_On));

        public static string Label_Off => ResourceManager.GetString(nameof(Label_Off));
    }
}
