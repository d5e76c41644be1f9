<?xml version="1.0" encoding="utf-8"?>
<!--
  First step of the download hierarchy: turns the barcode schema (items/item, where the resource
  types are the items with a dataClasses element) into a tree of rt elements by base resource type.
  A type whose base type is not in the schema starts a tree of its own. Guids are written lower
  case without braces.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="no" encoding="utf-8"/>

  <xsl:variable name="upper" select="'ABCDEF{}'"/>
  <xsl:variable name="lower" select="'abcdef'"/>

  <xsl:key name="typeByGuid" match="item[dataClasses]" use="translate(@guid, 'ABCDEF{}', 'abcdef')"/>
  <xsl:key name="typesByBase" match="item[dataClasses]" use="translate(baseResourceType, 'ABCDEF{}', 'abcdef')"/>

  <xsl:template match="/items">
    <hierarchy>
      <xsl:apply-templates select="item[dataClasses][not(key('typeByGuid', translate(baseResourceType, $upper, $lower)))]"/>
    </hierarchy>
  </xsl:template>

  <xsl:template match="item">
    <xsl:variable name="guid" select="translate(@guid, $upper, $lower)"/>
    <rt guid="{$guid}">
      <xsl:apply-templates select="key('typesByBase', $guid)"/>
    </rt>
  </xsl:template>
</xsl:stylesheet>
