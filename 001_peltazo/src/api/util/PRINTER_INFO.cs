namespace peltazo.api.util
{
    public struct PRINTER_INFO
    {
         /// <summary>
         /// All four fields share one string declaration; ip_addr is only meaningful for network
         /// printers.
         /// </summary>
         public string printer_name, /* Name of printer, for instance: "Send To OneNote" */ 
         printer_drivers, /* the supported driver(s), for instance: ["Microsoft Office Document Image Writer Driver","Send To OneNote Driver"] */  
         port_name, /* The Printer Port that the printer accepts data, for instance: ["XPSPort:"] */  
         ip_addr; /* -- supports network printers only */
    }
}
