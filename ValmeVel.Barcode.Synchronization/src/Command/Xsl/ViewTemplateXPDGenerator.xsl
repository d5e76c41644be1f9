<?xml version="1.0" encoding="utf-8"?>
<!--
  Builds the device's screen of a custom view template from its download template (t with name,
  dcs/dc/cs/c, as/a and the template configuration: options, action and fields): one XPD whose
  presentation, named by the template's guid, is a QuickViewState under the template menu. It
  shows the scanned resource's name and type and, in pnlAssetDetails, one row panel per visible
  field, named after the field (DC_<dataclass>_<column>, A_<association>), with the caption first
  and the value second.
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
    <bm:Presentation>
      <ab:QuickViewState Name="{@guid}">
        <xsl:attribute name="Text"><xsl:call-template name="text"><xsl:with-param name="value" select="name"/></xsl:call-template></xsl:attribute>
        <xsl:attribute name="CreateOnUnknown"><xsl:value-of select="translate($options[@name = 'CreateOnUnknown']/@default, $upper, $lower) = 'true'"/></xsl:attribute>
        <xsl:attribute name="UpdateLastScannedDate"><xsl:value-of select="translate($options[@name = 'UpdateLastScanDate']/@default, $upper, $lower) = 'true'"/></xsl:attribute>
        <bm:Display.AutoScroll>true</bm:Display.AutoScroll>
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
          <bm:Label Name="lblBarcode" Text="#string:AssetScan_Caption_Barcode" AutoSize="true" bm:Margin="4,4,4,0"/>
          <ctrl:ScanControl Name="txtBarcode" bm:Size="FillWidth" bm:Margin="4,2,4,0"/>
          <xsl:if test="translate($options[@name = 'CreateOnUnknown']/@visible, $upper, $lower) = 'true'">
            <bm:CheckBox Name="chkCreateOnUnknown" Text="#string:AssetScan_Caption_CreateNewAssetOnUnknownBarcode" CheckStateChanged="CreateOnUnknown_CheckStateChanged" bm:Size="FillWidth" bm:Margin="4,4,4,0"/>
          </xsl:if>
          <xsl:if test="translate($options[@name = 'UpdateLastScanDate']/@visible, $upper, $lower) = 'true'">
            <bm:CheckBox Name="chkUpdateLastScanDate" Text="#string:AssetScan_Caption_UpdateLastScannedDate" CheckStateChanged="UpdateLastScanDate_CheckStateChanged" bm:Size="FillWidth" bm:Margin="4,4,4,0"/>
          </xsl:if>
          <bm:Label Text="#string:AssetScan_Caption_Name" AutoSize="true" bm:Margin="4,8,4,0"/>
          <bm:Label Name="lblResourceNameValue" bm:Size="FillWidth" bm:Margin="4,2,4,0"/>
          <bm:Label Text="#string:AssetScan_Caption_ResType" AutoSize="true" bm:Margin="4,4,4,0"/>
          <bm:Label Name="lblResourceTypeValue" bm:Size="FillWidth" bm:Margin="4,2,4,0"/>
          <bm:Label Text="#string:AssetScan_Caption_AssetDetails" AutoSize="true" bm:Margin="4,8,4,0"/>
          <bm:Panel Name="pnlAssetDetails" AutoSize="true" bm:Size="FillWidth" bm:Margin="0,2,0,0">
            <bm:Panel.Controls>
              <xsl:call-template name="fields"/>
            </bm:Panel.Controls>
          </bm:Panel>
          <xsl:call-template name="buttons"/>
        </bm:Display.Controls>
      </ab:QuickViewState>
    </bm:Presentation>
  </xsl:template>

  <!-- The template's visible fields that the download kept: a row panel each, its caption label
       first and the value (a label, or a list for associations) second. -->
  <xsl:template name="fields">
    <xsl:variable name="t" select="."/>
    <xsl:for-each select="template/fields/field[translate(@visible, $upper, $lower) = 'true']">
      <xsl:variable name="guid" select="@guid"/>
      <xsl:variable name="column" select="@columnName"/>
      <xsl:choose>
        <xsl:when test="@type = 'DataClass'">
          <xsl:for-each select="$t/dcs/dc[@guid = $guid]/cs/c[@name = $column or @sname = $column][1]">
            <xsl:variable name="name" select="concat('DC_', $guid, '_', @sname)"/>
            <bm:Panel Name="{$name}" AutoSize="true" bm:Size="FillWidth" bm:Margin="0,2,0,0">
              <bm:Panel.Controls>
                <xsl:call-template name="caption"><xsl:with-param name="value" select="@label"/></xsl:call-template>
                <bm:Label Name="{$name}_value" bm:Size="FillWidth" bm:Margin="4,0,4,0">
                  <xsl:if test="@ctrl = 'ForeignKey'">
                    <xsl:attribute name="Click">ForeignKeyItem_Click</xsl:attribute>
                  </xsl:if>
                </bm:Label>
              </bm:Panel.Controls>
            </bm:Panel>
          </xsl:for-each>
        </xsl:when>
        <xsl:otherwise>
          <xsl:for-each select="$t/as/a[@guid = $guid]">
            <bm:Panel Name="A_{$guid}" AutoSize="true" bm:Size="FillWidth" bm:Margin="0,2,0,0">
              <bm:Panel.Controls>
                <xsl:call-template name="caption"><xsl:with-param name="value" select="name"/></xsl:call-template>
                <bm:BindableListView Name="A_{$guid}_value" Click="AssociationItem_Click" bm:Size="FillWidth" bm:Margin="4,0,4,0"/>
              </bm:Panel.Controls>
            </bm:Panel>
          </xsl:for-each>
        </xsl:otherwise>
      </xsl:choose>
    </xsl:for-each>
  </xsl:template>

  <xsl:template name="caption">
    <xsl:param name="value"/>
    <bm:Label AutoSize="true" bm:Margin="4,2,4,0">
      <xsl:attribute name="Text"><xsl:call-template name="text"><xsl:with-param name="value" select="$value"/></xsl:call-template></xsl:attribute>
    </bm:Label>
  </xsl:template>

  <!-- The commands the template's action values allow (New, Edit, View), as buttons. -->
  <xsl:template name="buttons">
    <xsl:variable name="actions" select="concat(',', translate(template/action/@values, ' ', ''), ',')"/>
    <xsl:if test="contains($actions, ',New,')">
      <xsl:call-template name="button">
        <xsl:with-param name="name" select="'mnuNew'"/>
        <xsl:with-param name="text" select="'#string:AssetScan_MenuItem_New'"/>
        <xsl:with-param name="click" select="'New_Click'"/>
      </xsl:call-template>
    </xsl:if>
    <xsl:if test="contains($actions, ',Edit,')">
      <xsl:call-template name="button">
        <xsl:with-param name="name" select="'mnuEdit'"/>
        <xsl:with-param name="text" select="'#string:AssetScan_MenutItem_Edit'"/>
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
