<?xml version="1.0" encoding="utf-8"?>
<!--
  Builds the device's screen of a custom update template from its download template (t with name,
  dcs/dc/cs/c, as/a and the template configuration: scanField, options, action and fields): one XPD
  whose presentation, named by the template's guid, is a QuickUpdateState. Each visible field is a
  check box that selects it (DC_<dataclass>_<column>_label, A_<association>_label,
  N_ResourceName_label) next to the value it applies, bound to the controller's Template. The
  template menu comes first; a Serial scan field makes the state search serial numbers, and with
  Selection on, where every field starts ticked, empty values are not applied.
  Parameter: platform (the device's ClientPlatform number; 2, the console control, takes the
  desktop System.Windows.Forms).
-->
<xsl:stylesheet version="1.0"
    xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:bm="FenriNor.Forms"
    xmlns:ab="Brareza.Barcoder[Barcoder]"
    xmlns:ctrl="Brareza.Barcoder.Controls[Barcoder]"
    xmlns:string="Brareza.Barcoder.Properties.Resources[Barcoder]"
    exclude-result-prefixes="xsl">
  <xsl:output method="xml" indent="no" encoding="utf-8"/>

  <xsl:param name="platform" select="2"/>

  <xsl:variable name="swf">
    <xsl:choose>
      <xsl:when test="$platform = 2">System.Windows.Forms[,2.0.0.0,,b77a5c561934e089]</xsl:when>
      <xsl:otherwise>System.Windows.Forms[,2.0.0.0,,969db8053d3322ac]</xsl:otherwise>
    </xsl:choose>
  </xsl:variable>
  <xsl:variable name="upper" select="'ABCDEFGHIJKLMNOPQRSTUVWXYZ'"/>
  <xsl:variable name="lower" select="'abcdefghijklmnopqrstuvwxyz'"/>

  <xsl:template match="/t">
    <xsl:variable name="options" select="template/options/option"/>
    <xsl:variable name="selection" select="translate($options[@name = 'Selection']/@default, $upper, $lower) = 'true'"/>
    <bm:Presentation>
      <ab:QuickUpdateState Name="{@guid}" InitialSelection="{$selection}">
        <xsl:attribute name="Text"><xsl:call-template name="text"><xsl:with-param name="value" select="name"/></xsl:call-template></xsl:attribute>
        <xsl:if test="template/@scanField = 'Serial'">
          <xsl:attribute name="SearchFields">SerialNumber</xsl:attribute>
        </xsl:if>
        <xsl:if test="$selection">
          <xsl:attribute name="ApplyToFlags">Replace, IgnoreEmpty</xsl:attribute>
        </xsl:if>
        <xsl:attribute name="CreateOnUnknown"><xsl:value-of select="translate($options[@name = 'CreateOnUnknown']/@default, $upper, $lower) = 'true'"/></xsl:attribute>
        <bm:Display.AutoScroll>true</bm:Display.AutoScroll>
        <bm:Display.Resources>
          <xsl:for-each select="dcs/dc">
            <xsl:element name="swf:BindingSource" namespace="{$swf}">
              <xsl:attribute name="bm:Name" namespace="FenriNor.Forms">DC_<xsl:value-of select="@guid"/>_bs</xsl:attribute>
              <xsl:attribute name="DataSource">!Template.DataClasses[<xsl:value-of select="@guid"/>]</xsl:attribute>
            </xsl:element>
          </xsl:for-each>
        </bm:Display.Resources>
        <bm:Display.Controls>
          <!-- The template menu and its home button. -->
          <xsl:element name="swf:MenuStrip" namespace="{$swf}">
            <xsl:attribute name="Name">mnuMain</xsl:attribute>
            <xsl:attribute name="Dock">Top</xsl:attribute>
            <xsl:attribute name="bm:ZOrder" namespace="FenriNor.Forms">ByDesign</xsl:attribute>
            <bm:MenuStrip.Items>
              <ab:TemplateMenu Name="mnuTemplate"/>
            </bm:MenuStrip.Items>
          </xsl:element>
          <bm:Label Name="lblName" Text="#string:QuickUpdate_Caption_Name" AutoSize="true" bm:Margin="4,4,4,0"/>
          <bm:Label Name="lblNameValue" bm:Size="FillWidth" bm:Margin="4,2,4,0"/>
          <bm:Label Name="lblResourceTypeValue" bm:Size="FillWidth" bm:Margin="4,2,4,0"/>
          <xsl:call-template name="scanFields"/>
          <xsl:if test="translate($options[@name = 'CreateOnUnknown']/@visible, $upper, $lower) = 'true'">
            <bm:CheckBox Name="chkCreateOnUnknown" Text="#string:QuickUpdate_Caption_CreateNewOnUnknownBarcode" bm:Size="FillWidth" bm:Margin="4,4,4,0">
              <bm:CheckBox.DataBindings>
                <bm:BindingProxy Property="Checked" DataSource="!" DataMember="CreateOnUnknown" DataSourceUpdateMode="OnPropertyChanged"/>
              </bm:CheckBox.DataBindings>
            </bm:CheckBox>
          </xsl:if>
          <bm:Label Text="#string:QuickUpdate_Caption_SetProperties" AutoSize="true" bm:Margin="4,8,4,0"/>
          <xsl:if test="translate($options[@name = 'ResourceName']/@visible, $upper, $lower) = 'true'">
            <bm:CheckBox Name="N_ResourceName_label" Text="#string:QuickUpdate_Caption_Name" Checked="{$selection}" CheckStateChanged="Control_CheckStateChanged" bm:Size="FillWidth" bm:Margin="4,4,4,0"/>
            <bm:TextBox Name="N_ResourceName_value" bm:Size="FillWidth" bm:Margin="4,2,4,0">
              <bm:TextBox.DataBindings>
                <bm:BindingProxy Property="Text" DataSource="!Template.Name" DataMember="Value" DataSourceUpdateMode="OnPropertyChanged"/>
              </bm:TextBox.DataBindings>
            </bm:TextBox>
          </xsl:if>
          <xsl:call-template name="fields">
            <xsl:with-param name="selection" select="$selection"/>
          </xsl:call-template>
          <xsl:call-template name="buttons"/>
        </bm:Display.Controls>
      </ab:QuickUpdateState>
    </bm:Presentation>
  </xsl:template>

  <!-- The scan field as the template's scanField asks: the barcode (lblBarcode) or the serial number
       (lblSerial), or a choice between them (rBtnBarcode, rBtnSerial), with the other one typed in
       beside it (BS_chkSerialBarcode, txtSerialBarcode) when the template wants the alternate field. -->
  <xsl:template name="scanFields">
    <xsl:variable name="scan" select="template/@scanField"/>
    <xsl:choose>
      <xsl:when test="$scan = 'Serial'">
        <bm:Label Name="lblSerial" Text="#string:Receiving_Caption_SerialNumber" AutoSize="true" bm:Margin="4,8,4,0"/>
      </xsl:when>
      <xsl:when test="$scan = 'BarcodeOrSerialWithAlternateField' or $scan = 'BarcodeOrSerialWithoutAlternateField'">
        <xsl:call-template name="radio">
          <xsl:with-param name="name" select="'rBtnBarcode'"/>
          <xsl:with-param name="text" select="'#string:Receiving_Caption_Barcode'"/>
        </xsl:call-template>
        <xsl:call-template name="radio">
          <xsl:with-param name="name" select="'rBtnSerial'"/>
          <xsl:with-param name="text" select="'#string:Receiving_Caption_SerialNumber'"/>
        </xsl:call-template>
      </xsl:when>
      <xsl:otherwise>
        <bm:Label Name="lblBarcode" Text="#string:QuickUpdate_Caption_Barcode" AutoSize="true" bm:Margin="4,8,4,0"/>
      </xsl:otherwise>
    </xsl:choose>
    <ctrl:ScanControl Name="txtBarcode" bm:Size="FillWidth" bm:Margin="4,2,4,0"/>
    <xsl:if test="$scan = 'BarcodeOrSerialWithAlternateField'">
      <xsl:element name="swf:CheckBox" namespace="{$swf}">
        <xsl:attribute name="Name">BS_chkSerialBarcode</xsl:attribute>
        <xsl:attribute name="Text">#string:Receiving_Caption_SerialNumberWithColon</xsl:attribute>
        <xsl:attribute name="bm:Size" namespace="FenriNor.Forms">FillWidth</xsl:attribute>
        <xsl:attribute name="bm:Margin" namespace="FenriNor.Forms">4,4,4,0</xsl:attribute>
      </xsl:element>
      <ctrl:DirectScanTextBox Name="txtSerialBarcode" bm:Size="FillWidth" bm:Margin="4,2,4,0">
        <ctrl:DirectScanTextBox.DataBindings>
          <bm:BindingProxy Property="Text" DataSource="!SerialBarcode" DataMember="c1" DataSourceUpdateMode="OnPropertyChanged"/>
        </ctrl:DirectScanTextBox.DataBindings>
      </ctrl:DirectScanTextBox>
    </xsl:if>
  </xsl:template>

  <xsl:template name="radio">
    <xsl:param name="name"/>
    <xsl:param name="text"/>
    <xsl:element name="swf:RadioButton" namespace="{$swf}">
      <xsl:attribute name="Name"><xsl:value-of select="$name"/></xsl:attribute>
      <xsl:attribute name="Text"><xsl:value-of select="$text"/></xsl:attribute>
      <xsl:attribute name="Checked"><xsl:value-of select="$name = 'rBtnBarcode'"/></xsl:attribute>
      <xsl:attribute name="CheckedChanged">ScanField_Changed</xsl:attribute>
      <xsl:attribute name="bm:Margin" namespace="FenriNor.Forms">4,4,4,0</xsl:attribute>
      <xsl:if test="$name = 'rBtnSerial'">
        <xsl:attribute name="bm:Inline" namespace="FenriNor.Forms">true</xsl:attribute>
      </xsl:if>
    </xsl:element>
  </xsl:template>

  <!-- The template's visible fields that the download kept (data class columns the schema sends,
       associations the profile allows). -->
  <xsl:template name="fields">
    <xsl:param name="selection"/>
    <xsl:variable name="t" select="."/>
    <xsl:for-each select="template/fields/field[translate(@visible, $upper, $lower) = 'true']">
      <xsl:variable name="guid" select="@guid"/>
      <xsl:variable name="column" select="@columnName"/>
      <xsl:choose>
        <xsl:when test="@type = 'DataClass'">
          <xsl:for-each select="$t/dcs/dc[@guid = $guid]/cs/c[@name = $column or @sname = $column][1]">
            <xsl:variable name="name" select="concat('DC_', $guid, '_', @sname)"/>
            <bm:CheckBox Name="{$name}_label" Checked="{$selection}" CheckStateChanged="Control_CheckStateChanged" bm:Size="FillWidth" bm:Margin="4,4,4,0">
              <xsl:attribute name="Text"><xsl:call-template name="text"><xsl:with-param name="value" select="@label"/></xsl:call-template></xsl:attribute>
            </bm:CheckBox>
            <xsl:call-template name="value">
              <xsl:with-param name="name" select="concat($name, '_value')"/>
              <xsl:with-param name="source" select="concat('^DC_', $guid, '_bs')"/>
            </xsl:call-template>
          </xsl:for-each>
        </xsl:when>
        <xsl:otherwise>
          <xsl:for-each select="$t/as/a[@guid = $guid]">
            <bm:CheckBox Name="A_{$guid}_label" Checked="{$selection}" CheckStateChanged="Control_CheckStateChanged" bm:Size="FillWidth" bm:Margin="4,4,4,0">
              <xsl:attribute name="Text"><xsl:call-template name="text"><xsl:with-param name="value" select="name"/></xsl:call-template></xsl:attribute>
            </bm:CheckBox>
            <bm:Picker Name="A_{$guid}_value" DataSource="!Template.Associations[{$guid}]" EditClick="Picker_Click" bm:Size="FillWidth" bm:Margin="4,2,4,0"/>
          </xsl:for-each>
        </xsl:otherwise>
      </xsl:choose>
    </xsl:for-each>
  </xsl:template>

  <!-- The value of a data class column (the context c), bound to its column of the template. -->
  <xsl:template name="value">
    <xsl:param name="name"/>
    <xsl:param name="source"/>
    <xsl:choose>
      <xsl:when test="@ctrl = 'ForeignKey'">
        <bm:Picker Name="{$name}" EditClick="ForeignKeyPicker_Click" Cleared="ForeignKeyPicker_Cleared" bm:Size="FillWidth" bm:Margin="4,2,4,0">
          <bm:Picker.DataSource>
            <xsl:element name="swf:BindingSource" namespace="{$swf}">
              <xsl:attribute name="DataSource"><xsl:value-of select="$source"/></xsl:attribute>
              <xsl:attribute name="DataMember"><xsl:value-of select="@sname"/></xsl:attribute>
            </xsl:element>
          </bm:Picker.DataSource>
        </bm:Picker>
      </xsl:when>
      <xsl:when test="@ctrl = 'StaticList'">
        <xsl:element name="swf:ComboBox" namespace="{$swf}">
          <xsl:attribute name="Name"><xsl:value-of select="$name"/></xsl:attribute>
          <xsl:attribute name="DropDownStyle">DropDownList</xsl:attribute>
          <xsl:attribute name="DataSource">!Template.DataClasses[<xsl:value-of select="../../@guid"/>].Columns[<xsl:value-of select="@sname"/>].Options</xsl:attribute>
          <xsl:attribute name="bm:Size" namespace="FenriNor.Forms">FillWidth</xsl:attribute>
          <xsl:attribute name="bm:Margin" namespace="FenriNor.Forms">4,2,4,0</xsl:attribute>
          <bm:ComboBox.DataBindings>
            <bm:BindingProxy Property="SelectedItem" DataSource="{$source}" DataMember="{@sname}" Format="StaticListBinding_Format" Parse="StaticListBinding_Parse"/>
          </bm:ComboBox.DataBindings>
        </xsl:element>
      </xsl:when>
      <xsl:when test="@type = 'bit'">
        <xsl:element name="swf:CheckBox" namespace="{$swf}">
          <xsl:attribute name="Name"><xsl:value-of select="$name"/></xsl:attribute>
          <xsl:attribute name="bm:Margin" namespace="FenriNor.Forms">4,2,4,0</xsl:attribute>
          <bm:CheckBox.DataBindings>
            <bm:BindingProxy Property="Checked" DataSource="{$source}" DataMember="{@sname}" DataSourceUpdateMode="OnPropertyChanged"/>
          </bm:CheckBox.DataBindings>
        </xsl:element>
      </xsl:when>
      <xsl:otherwise>
        <bm:TextBox Name="{$name}" bm:Size="FillWidth" bm:Margin="4,2,4,0">
          <xsl:if test="number(@size) &gt; 0">
            <xsl:attribute name="MaxLength"><xsl:value-of select="@size"/></xsl:attribute>
          </xsl:if>
          <bm:TextBox.DataBindings>
            <bm:BindingProxy Property="Text" DataSource="{$source}" DataMember="{@sname}" DataSourceUpdateMode="OnPropertyChanged"/>
          </bm:TextBox.DataBindings>
        </bm:TextBox>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <!-- The commands the template's action values allow (New, Edit, View), as buttons. -->
  <xsl:template name="buttons">
    <xsl:variable name="actions" select="concat(',', translate(template/action/@values, ' ', ''), ',')"/>
    <xsl:if test="contains($actions, ',New,')">
      <xsl:call-template name="button">
        <xsl:with-param name="name" select="'mnuNew'"/>
        <xsl:with-param name="text" select="'#string:MenuItem_New'"/>
        <xsl:with-param name="click" select="'New_Click'"/>
      </xsl:call-template>
    </xsl:if>
    <xsl:if test="contains($actions, ',Edit,')">
      <xsl:call-template name="button">
        <xsl:with-param name="name" select="'mnuEdit'"/>
        <xsl:with-param name="text" select="'#string:View_MenuItem_Edit'"/>
        <xsl:with-param name="click" select="'Edit_Click'"/>
      </xsl:call-template>
    </xsl:if>
    <xsl:if test="contains($actions, ',View,')">
      <xsl:call-template name="button">
        <xsl:with-param name="name" select="'mnuView'"/>
        <xsl:with-param name="text" select="'#string:View_MenuItem_View'"/>
        <xsl:with-param name="click" select="'View_Click'"/>
      </xsl:call-template>
    </xsl:if>
  </xsl:template>

  <xsl:template name="button">
    <xsl:param name="name"/>
    <xsl:param name="text"/>
    <xsl:param name="click"/>
    <xsl:element name="swf:Button" namespace="{$swf}">
      <xsl:attribute name="Name"><xsl:value-of select="$name"/></xsl:attribute>
      <xsl:attribute name="Text"><xsl:value-of select="$text"/></xsl:attribute>
      <xsl:attribute name="Click"><xsl:value-of select="$click"/></xsl:attribute>
      <xsl:attribute name="bm:Margin" namespace="FenriNor.Forms">4,8,4,4</xsl:attribute>
    </xsl:element>
  </xsl:template>

  <!-- Text from the template, with a leading # doubled so that the renderer does not read it as a
       resource key. -->
  <xsl:template name="text">
    <xsl:param name="value"/>
    <xsl:if test="starts-with($value, '#')">#</xsl:if>
    <xsl:value-of select="$value"/>
  </xsl:template>
</xsl:stylesheet>
