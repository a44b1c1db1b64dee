<?xml version="1.0" encoding="utf-8"?>
<!-- Documents found by a SEARCH or BPROPFIND (with the export's <properties> appended) as export documents:
     <documents><document name folderRef href physicalPath propertySet [version] [versionComments]><property ref="id">value (or
     <val/> for each of several values)</property>...</document></documents>, with the defined properties they
     have. A version (with a BaseDoc) stands in its document's folder; physicalPath is physicalRootPath followed
     by the document's path from the workspace (the exporter makes each version's name unique); a property's id is
     its namespace and name (a '#' between them unless the namespace ends in ':' or '/'), the name's "_x0020_"
     read as a space when doXmlNameDecode is 1. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:a="DAV:" xmlns:c="xml:"
    xmlns:e="urn:schemas-microsoft-com:publishing:" exclude-result-prefixes="a c e">
  <xsl:output method="xml" indent="no" omit-xml-declaration="yes"/>
  <xsl:param name="physicalRootPath"/>
  <xsl:param name="documentsRootPath"/>
  <xsl:param name="doXmlNameDecode"/>
  <xsl:variable name="defined" select="/a:multistatus/properties/property/@id"/>
  <xsl:variable name="workspace">
    <xsl:call-template name="parent"><xsl:with-param name="url" select="$documentsRootPath"/></xsl:call-template>
  </xsl:variable>

  <xsl:template match="/">
    <documents>
      <xsl:for-each select="a:multistatus/a:response">
        <xsl:variable name="p" select="a:propstat/a:prop"/>
        <xsl:variable name="document" select="(a:href[not(string($p/e:BaseDoc))] | $p/e:BaseDoc)[1]"/>
        <document name="{$p/a:displayname}">
          <xsl:attribute name="folderRef">
            <xsl:call-template name="parent"><xsl:with-param name="url" select="$document"/></xsl:call-template>
          </xsl:attribute>
          <xsl:attribute name="href"><xsl:value-of select="a:href"/></xsl:attribute>
          <xsl:variable name="path">
            <xsl:call-template name="spaces"><xsl:with-param name="text" select="$document"/></xsl:call-template>
          </xsl:variable>
          <xsl:attribute name="physicalPath"><xsl:value-of select="concat($physicalRootPath, substring-after($path, $workspace))"/></xsl:attribute>
          <xsl:attribute name="propertySet"><xsl:value-of select="$p/a:contentclass"/></xsl:attribute>
          <xsl:if test="string($p/e:FriendlyVersionID)">
            <xsl:attribute name="version"><xsl:value-of select="$p/e:FriendlyVersionID"/></xsl:attribute>
          </xsl:if>
          <xsl:if test="string($p/e:Comment)">
            <xsl:attribute name="versionComments"><xsl:value-of select="$p/e:Comment"/></xsl:attribute>
          </xsl:if>
          <xsl:for-each select="$p/*">
            <xsl:variable name="ns" select="namespace-uri()"/>
            <xsl:variable name="last" select="substring($ns, string-length($ns))"/>
            <xsl:variable name="name">
              <xsl:choose>
                <xsl:when test="$doXmlNameDecode = '1'">
                  <xsl:call-template name="spaces">
                    <xsl:with-param name="text" select="local-name()"/>
                    <xsl:with-param name="from" select="'_x0020_'"/>
                  </xsl:call-template>
                </xsl:when>
                <xsl:otherwise><xsl:value-of select="local-name()"/></xsl:otherwise>
              </xsl:choose>
            </xsl:variable>
            <xsl:variable name="id" select="concat($ns, substring('#', 1, number($ns != '' and $last != ':' and $last != '/')), $name)"/>
            <xsl:if test="$id = $defined">
              <property ref="{$id}">
                <xsl:choose>
                  <xsl:when test="c:v"><xsl:for-each select="c:v"><val><xsl:value-of select="."/></val></xsl:for-each></xsl:when>
                  <xsl:otherwise><xsl:value-of select="."/></xsl:otherwise>
                </xsl:choose>
              </property>
            </xsl:if>
          </xsl:for-each>
        </document>
      </xsl:for-each>
    </documents>
  </xsl:template>

  <!-- The URL up to its last '/'. -->
  <xsl:template name="parent">
    <xsl:param name="url"/>
    <xsl:if test="contains($url, '/')">
      <xsl:value-of select="substring-before($url, '/')"/>
      <xsl:if test="contains(substring-after($url, '/'), '/')">/</xsl:if>
      <xsl:call-template name="parent"><xsl:with-param name="url" select="substring-after($url, '/')"/></xsl:call-template>
    </xsl:if>
  </xsl:template>

  <!-- The text with each "from" read as a space: "%20" in hrefs (the documents root path comes escaped alike with it
       read so), "_x0020_" in encoded names. -->
  <xsl:template name="spaces">
    <xsl:param name="text"/>
    <xsl:param name="from" select="'%20'"/>
    <xsl:choose>
      <xsl:when test="contains($text, $from)">
        <xsl:value-of select="concat(substring-before($text, $from), ' ')"/>
        <xsl:call-template name="spaces">
          <xsl:with-param name="text" select="substring-after($text, $from)"/>
          <xsl:with-param name="from" select="$from"/>
        </xsl:call-template>
      </xsl:when>
      <xsl:otherwise><xsl:value-of select="$text"/></xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
