<?xml version="1.0" encoding="utf-8"?>
<!-- Folders found by a SEARCH (with the export's <propertySets> appended) as export folders, keeping those at or
     below documentsRootPath: <folders><folder name href inheritSecurity propertySet="SPS1Folder"><property ref/>...
     <propertySets><propertySet ref="content class"/></propertySets></folder></folders> (the exporter puts the
     folder's object properties before <propertySets> and its sub-folders after them). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:a="DAV:" xmlns:c="xml:"
    xmlns:e="urn:schemas-microsoft-com:publishing:" xmlns:x="urn:schemas-microsoft-com:exch-data:"
    exclude-result-prefixes="a c e x">
  <xsl:output method="xml" indent="no" omit-xml-declaration="yes"/>
  <xsl:param name="documentsRootPath"/>
  <xsl:variable name="sets" select="/a:multistatus/propertySets/propertySet/@name"/>
  <xsl:template match="/">
    <folders>
      <xsl:for-each select="a:multistatus/a:response">
        <xsl:variable name="p" select="a:propstat/a:prop"/>
        <xsl:variable name="href">
          <xsl:call-template name="spaces"><xsl:with-param name="text" select="a:href"/></xsl:call-template>
        </xsl:variable>
        <xsl:if test="$href = $documentsRootPath or starts-with($href, concat($documentsRootPath, '/'))">
          <folder name="{$p/a:displayname}" href="{a:href}" propertySet="SPS1Folder">
            <xsl:attribute name="inheritSecurity">
              <xsl:value-of select="not($p/e:AreRolesInherited = '0' or $p/e:AreRolesInherited = 'false')"/>
            </xsl:attribute>
            <xsl:for-each select="$p/a:creationdate | $p/a:getlastmodified | $p/e:owner">
              <property ref="{concat(namespace-uri(), local-name())}"><xsl:value-of select="."/></property>
            </xsl:for-each>
            <property ref="enhancedFolder"><xsl:value-of select="$p/a:contentclass = 'urn:content-classes:smartfolder'"/></property>
            <propertySets>
              <xsl:for-each select="$p/x:expected-content-class/c:v | $p/x:expected-content-class[not(c:v)] | $p/x:defaultContentClass">
                <xsl:if test=". = $sets">
                  <propertySet ref="{.}"/>
                </xsl:if>
              </xsl:for-each>
            </propertySets>
          </folder>
        </xsl:if>
      </xsl:for-each>
    </folders>
  </xsl:template>

  <!-- The text with each "%20" read as a space (hrefs come escaped, the documents root path escaped alike with it read so). -->
  <xsl:template name="spaces">
    <xsl:param name="text"/>
    <xsl:choose>
      <xsl:when test="contains($text, '%20')">
        <xsl:value-of select="concat(substring-before($text, '%20'), ' ')"/>
        <xsl:call-template name="spaces"><xsl:with-param name="text" select="substring-after($text, '%20')"/></xsl:call-template>
      </xsl:when>
      <xsl:otherwise><xsl:value-of select="$text"/></xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
