<?xml version="1.0" encoding="utf-8"?>
<!-- The workspace's profiles (a SEARCH of its content class definitions, with the export's <properties>
     appended) as document property sets: <propertySets><propertySet name="content class" description="profile
     title" forFolder="false"><property id="..."/></propertySet></propertySets>, each with the defined
     properties of its property order and the profile property. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:a="DAV:" xmlns:c="xml:"
    xmlns:o="urn:schemas-microsoft-com:office:office" xmlns:g="urn:schemas-microsoft-com:xml-data"
    xmlns:e="urn:schemas-microsoft-com:publishing:" exclude-result-prefixes="a c o g e">
  <xsl:output method="xml" indent="no" omit-xml-declaration="yes"/>
  <xsl:variable name="defined" select="/a:multistatus/properties/property/@id"/>
  <xsl:template match="/">
    <propertySets>
      <xsl:for-each select="a:multistatus/a:response/a:propstat/a:prop">
        <propertySet name="{g:name}" description="{o:Title}" forFolder="false">
          <xsl:for-each select="e:propertyorder/c:v | e:propertyorder[not(c:v)]">
            <xsl:if test=". = $defined">
              <property id="{.}"/>
            </xsl:if>
          </xsl:for-each>
          <xsl:if test="$defined = 'DAV:contentclass'">
            <property id="DAV:contentclass"/>
          </xsl:if>
        </propertySet>
      </xsl:for-each>
    </propertySets>
  </xsl:template>
</xsl:stylesheet>
