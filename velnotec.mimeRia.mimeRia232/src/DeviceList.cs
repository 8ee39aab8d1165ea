#pragma warning disable 1591

using System.Xml.Serialization;

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public class DeviceList {
    
    private DeviceListDevice[] itemsField;

    [System.Xml.Serialization.XmlElementAttribute("Device", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public DeviceListDevice[] Items {
        get {
            return this.itemsField;
        }
        set {
            this.itemsField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class DeviceListDevice {
    
    private string cOMPortField;
    
    private string ipAddrField;
    
    private uint characterDistanceField;
    
    private uint flowControlCTSField;
    
    private uint flowControlDSRField;
    
    private uint flowControlDTRField;
    
    private uint flowControlRTSField;
    
    private uint flowControlXonField;
    
    private uint halfDuplexField;
    
    private uint noModemSignalsField;
    
    private string tC57FormatField;
    
    private string tC57HeaderField;
    
    private string tC57LenField;
    
    private uint totalReadTimeoutField;
    
    private uint transparentModeField;
    
    private uint exclusiveDeviceAccessField;
    
    private uint useAppCharTOField;
    
    private uint useTC57Field;
    
    private string passwordField;
    
    private string commentField;
    
    private string macIDField;
    
    private double bufferMinFreeField;

    public DeviceListDevice() {
        this.cOMPortField = "";
        this.characterDistanceField = ((uint)(10));
        this.flowControlCTSField = ((uint)(0));
        this.flowControlDSRField = ((uint)(0));
        this.flowControlDTRField = ((uint)(1));
        this.flowControlRTSField = ((uint)(1));
        this.flowControlXonField = ((uint)(0));
        this.halfDuplexField = ((uint)(0));
        this.noModemSignalsField = ((uint)(0));
        this.tC57FormatField = "";
        this.tC57HeaderField = "";
        this.tC57LenField = "";
        this.totalReadTimeoutField = ((uint)(100));
        this.transparentModeField = ((uint)(1));
        this.exclusiveDeviceAccessField = ((uint)(1));
        this.useAppCharTOField = ((uint)(0));
        this.useTC57Field = ((uint)(0));
        this.passwordField = "";
        this.macIDField = "";
        this.bufferMinFreeField = 0.5D;
    }

    public bool IsEqual(DeviceListDevice dld)
    {
        if (cOMPortField != dld.cOMPortField)
        {
            return false;
        }
        if (ipAddrField != dld.ipAddrField)
        {
            return false;
        }
        if (characterDistanceField != dld.characterDistanceField)
        {
            return false;
        }
        if (flowControlCTSField != dld.flowControlCTSField)
        {
            return false;
        }
        if (flowControlDSRField != dld.flowControlDSRField)
        {
            return false;
        }
        if (flowControlDTRField != dld.flowControlDTRField)
        {
            return false;
        }
        if (flowControlRTSField != dld.flowControlRTSField)
        {
            return false;
        }
        if (flowControlXonField != dld.flowControlXonField)
        {
            return false;
        }
        if (halfDuplexField != dld.halfDuplexField)
        {
            return false;
        }
        if (noModemSignalsField != dld.NoModemSignals)
        {
            return false;
        }
        if (tC57FormatField != dld.tC57FormatField)
        {
            return false;
        }
        if (tC57HeaderField != dld.tC57HeaderField)
        {
            return false;
        }
        if (tC57LenField != dld.tC57LenField)
        {
            return false;
        }
        if (totalReadTimeoutField != dld.totalReadTimeoutField)
        {
            return false;
        }
        if (transparentModeField != dld.transparentModeField)
        {
            return false;
        }
        if (exclusiveDeviceAccessField != dld.exclusiveDeviceAccessField)
        {
            return false;
        }
        if (useAppCharTOField != dld.useAppCharTOField)
        {
            return false;
        }
        if (useTC57Field != dld.useTC57Field)
        {
            return false;
        }
        if (passwordField != dld.passwordField)
        {
            return false;
        }
        if (macIDField != dld.macIDField)
        {
            return false;
        }
        if (bufferMinFreeField != dld.bufferMinFreeField)
        {
            return false;
        }
        return true;
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string COMPort {
        get {
            return this.cOMPortField;
        }
        set {
            this.cOMPortField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ipAddr {
        get {
            return this.ipAddrField;
        }
        set {
            this.ipAddrField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public uint CharacterDistance {
        get {
            return this.characterDistanceField;
        }
        set {
            this.characterDistanceField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public uint FlowControlCTS {
        get {
            return this.flowControlCTSField;
        }
        set {
            this.flowControlCTSField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public uint FlowControlDSR {
        get {
            return this.flowControlDSRField;
        }
        set {
            this.flowControlDSRField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public uint FlowControlDTR {
        get {
            return this.flowControlDTRField;
        }
        set {
            this.flowControlDTRField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public uint FlowControlRTS {
        get {
            return this.flowControlRTSField;
        }
        set {
            this.flowControlRTSField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public uint FlowControlXon {
        get {
            return this.flowControlXonField;
        }
        set {
            this.flowControlXonField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public uint HalfDuplex {
        get {
            return this.halfDuplexField;
        }
        set {
            this.halfDuplexField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public uint NoModemSignals {
        get {
            return this.noModemSignalsField;
        }
        set {
            this.noModemSignalsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string TC57Format {
        get {
            return this.tC57FormatField;
        }
        set {
            this.tC57FormatField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string TC57Header {
        get {
            return this.tC57HeaderField;
        }
        set {
            this.tC57HeaderField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string TC57Len {
        get {
            return this.tC57LenField;
        }
        set {
            this.tC57LenField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public uint TotalReadTimeout {
        get {
            return this.totalReadTimeoutField;
        }
        set {
            this.totalReadTimeoutField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public uint TransparentMode {
        get {
            return this.transparentModeField;
        }
        set {
            this.transparentModeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public uint ExclusiveDeviceAccess {
        get {
            return this.exclusiveDeviceAccessField;
        }
        set {
            this.exclusiveDeviceAccessField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public uint UseAppCharTO {
        get {
            return this.useAppCharTOField;
        }
        set {
            this.useAppCharTOField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public uint UseTC57 {
        get {
            return this.useTC57Field;
        }
        set {
            this.useTC57Field = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Password {
        get {
            return this.passwordField;
        }
        set {
            this.passwordField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Comment {
        get {
            return this.commentField;
        }
        set {
            this.commentField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string macID {
        get {
            return this.macIDField;
        }
        set {
            this.macIDField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public double BufferMinFree {
        get {
            return this.bufferMinFreeField;
        }
        set {
            this.bufferMinFreeField = value;
        }
    }
}
