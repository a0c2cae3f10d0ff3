/*
 * Registers, through the installer framework, one performance counter category whose name, help
 * text and counter names all come from StringResources. Nine counters are created: an item count,
 * four per-second rates, and two averages of 64-bit counts, each average directly followed by the
 * AverageBase counter it divides by.
 */
namespace Sydavan.Client {
    using System.Configuration.Install;
    using System.Diagnostics;
    using System.ComponentModel;
    using Sydavan.Client.Resources;
    
    /// <summary>
    ///    <para>Installs the performance counters used by the state server client.</para>
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer {
        /// <summary>
        /// Built and added to Installers in InitializeComponent, so it runs as part of this
        /// installer.
        /// </summary>
        private PerformanceCounterInstaller performanceCounterInstaller;
            
        private System.ComponentModel.Container components = null;
        
        /// <summary>
        /// Creates a new <see cref='ProjectInstaller'/> instance. 
        /// </summary>
        public ProjectInstaller() {
            // This call is required by the Designer
            InitializeComponent();
        }
        
        /// <summary>
        /// Cleans up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if( disposing ) {
                if(this.components != null)
                    this.components.Dispose();
            }

            base.Dispose( disposing );
        }

        // Required by Counter Designer
        private void InitializeComponent() {
            // Create an instance of PerformanceCounterInstaller class.
            performanceCounterInstaller = new PerformanceCounterInstaller();

            this.performanceCounterInstaller.CategoryName = Sydavan.Client.Resources.StringResources.PM_Category;
            this.performanceCounterInstaller.CategoryHelp = Sydavan.Client.Resources.StringResources.PM_CategoryDescription;
            
            CounterCreationData[] mcounters = new CounterCreationData[]{
                new CounterCreationData(StringResources.PM_TotalObjects, StringResources.PM_TotalObjectsDescription, PerformanceCounterType.NumberOfItems32 ), 
                new CounterCreationData(StringResources.PM_Creates, StringResources.PM_CreatesDescription, PerformanceCounterType.RateOfCountsPerSecond32), 
                new CounterCreationData(StringResources.PM_Reads, StringResources.PM_ReadsDescription,PerformanceCounterType.RateOfCountsPerSecond32 ), 
                new CounterCreationData(StringResources.PM_Updates, StringResources.PM_UpdatesDescription,PerformanceCounterType.RateOfCountsPerSecond32 ), 
                new CounterCreationData(StringResources.PM_Deletes, StringResources.PM_DeletesDescription, PerformanceCounterType.RateOfCountsPerSecond32 ), 
                new CounterCreationData(StringResources.PM_BytesRead, StringResources.PM_BytesReadDescription,PerformanceCounterType.AverageCount64 ), 
                new CounterCreationData(StringResources.PM_BytesReadBase, "",PerformanceCounterType.AverageBase ), 
                new CounterCreationData(StringResources.PM_BytesWritten, StringResources.PM_BytesWrittenDescription,PerformanceCounterType.AverageCount64 ), 
                new CounterCreationData(StringResources.PM_BytesWrittenBase, "",  PerformanceCounterType.AverageBase) 
           };

            this.performanceCounterInstaller.Counters.AddRange(mcounters);

            // Add the PerformanceCounterInstaller to the Project Installer
            Installers.Add(performanceCounterInstaller);
        }
    }
}
